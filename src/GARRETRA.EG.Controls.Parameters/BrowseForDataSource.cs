using System;
using System.Windows.Forms;

namespace GARRETRA.EG.Controls.Parameters
{
	/// <summary>
	/// Lets the user choose a data set for a data-source prompt; false when nothing was chosen.
	/// </summary>
	public delegate bool BrowseForDataSource(Form parentForm, string title, string settingsKey, out string server,
		out string libref, out string dataset, out string sbip, out string label);
}
