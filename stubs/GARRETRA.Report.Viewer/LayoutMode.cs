// Stand-in for the maker's GARRETRA.Report.Viewer library: how a report is laid out on screen.
using System;

namespace GARRETRA.Report.Viewer
{
	/// <summary>
	/// The layout of a report view.
	/// </summary>
	public enum LayoutMode
	{
		/// <summary>One continuous page.</summary>
		Normal,
		/// <summary>Printed pages.</summary>
		Page
	}
}
