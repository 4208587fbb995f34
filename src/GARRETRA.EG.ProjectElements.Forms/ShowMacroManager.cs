using System;
using System.Windows.Forms;
using GARRETRA.EG.Controls.Parameters;

namespace GARRETRA.EG.ProjectElements.Forms
{
	/// <summary>
	/// Asks the host to show the prompt (macro variable) manager over <paramref name="parentWindow"/>,
	/// offering the given sources for loading prompt values.
	/// </summary>
	public delegate void ShowMacroManager(Form parentWindow, LoadValueOptionType optypes);
}
