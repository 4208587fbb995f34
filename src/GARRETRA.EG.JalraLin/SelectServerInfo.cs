using System;

namespace GARRETRA.EG.JalraLin
{
	public class SelectServerInfo
	{
	}
}
