using System;

namespace GARRETRA.EG.JalraLin
{
	public enum WindowTileOrientation
	{
		SideBySide,
		Single,
		Stacked
	}
}
