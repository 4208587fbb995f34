using System;

namespace GARRETRA.EG.ProjectElementViews
{
	/// <summary>
	/// Handles the commands an element view asks the main window to carry out.
	/// </summary>
	public delegate void ElementViewEventHandler(object sender, ElementViewEventArgs e);
}
