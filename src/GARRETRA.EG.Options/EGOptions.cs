using System;

namespace GARRETRA.EG.Options
{
	public class EGOptions
	{
	}
}
