using System;

namespace GARRETRA.EG.ProjectElements.Forms
{
	/// <summary>Asks the host to show its Options dialog (a dialog's Options button raises it).</summary>
	public delegate void ShowOptions(object sender, EventArgs e);
}
