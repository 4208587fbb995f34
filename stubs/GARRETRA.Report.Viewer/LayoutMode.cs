// SKELETON
using System;

namespace GARRETRA.Report.Viewer
{
	public enum LayoutMode
	{
		Normal,
		Page
	}
}
