using System;

namespace GARRETRA.EG.Utilities
{
	public enum CodeCommandSplitStyle
	{
		Both,
		None,
		SideBySide,
		Stacked
	}
}
