using System;

namespace GARRETRA.EG.Utilities
{
	/// <summary>
	/// How a program editor is split into panes.
	/// </summary>
	public enum CodeCommandSplitStyle
	{
		/// <summary>Split both ways (four panes).</summary>
		Both,
		/// <summary>Not split.</summary>
		None,
		/// <summary>Two panes side by side.</summary>
		SideBySide,
		/// <summary>Two panes one above the other.</summary>
		Stacked
	}
}
