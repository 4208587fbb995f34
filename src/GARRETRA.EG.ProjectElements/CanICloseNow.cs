using System.Windows.Forms;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// Asks the application whether a task dialog may close (e.g. whether existing results may be replaced).
	/// </summary>
	public delegate bool CanICloseNow(SubmitableElement element, IWin32Window owner);
}
