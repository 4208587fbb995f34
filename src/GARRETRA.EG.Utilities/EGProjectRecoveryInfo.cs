using System;

namespace GARRETRA.EG.Utilities
{
	public class EGProjectRecoveryInfo
	{
	}
}
