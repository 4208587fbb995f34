using System;
using System.Windows.Forms;
using GARRETRA.EG.DataAccess.OpenDialogs;

namespace GARRETRA.EG.StoredProcessAuthoring
{
	/// <summary>
	/// Lets the user choose code from <paramref name="source"/> (this computer, a server, the project) and returns it.
	/// </summary>
	public delegate DialogResult NewItemsAdder(IWin32Window owner, FODType source, out string code);
}
