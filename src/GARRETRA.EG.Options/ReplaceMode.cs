using System;

namespace GARRETRA.EG.Options
{
	public enum ReplaceMode
	{
		Always,
		Ask,
		Never,
		Replace
	}
}
