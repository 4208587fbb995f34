using System;
using System.Data;
using System.Windows.Forms;

namespace GARRETRA.EG.Controls.Parameters
{
	/// <summary>
	/// Lets the user choose data from the given source and returns its rows (a column of which
	/// becomes a prompt's list of values); null when the user cancels or nothing could be read.
	/// </summary>
	public delegate DataTable GetValuesCallback(IWin32Window owner, LoadValueOptionType source);
}
