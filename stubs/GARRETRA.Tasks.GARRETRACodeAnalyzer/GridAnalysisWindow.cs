// Stand-in for the maker's code analyzer (GARRETRA.Tasks.GARRETRACodeAnalyzer): the window that prepares a program for
// grid computing. The stand-in lists the program's steps; it generates no grid code.
using System;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements;

namespace GARRETRA.Tasks.GARRETRACodeAnalyzer
{
	/// <summary>
	/// Shows the steps of a program that grid code would distribute. <see cref="NewCode"/> stays null: no grid code is generated.
	/// </summary>
	public class GridAnalysisWindow : GARRETRACodeAnalysisWindow
	{
		/// <summary>Creates the window for the program of <paramref name="task"/>.</summary>
		public GridAnalysisWindow(CodeTask task, IWin32Window owner)
			: base(task, owner, "Analyze Program for Grid Computing")
		{
		}

		/// <summary>The program with grid code; null (the stand-in generates none).</summary>
		public Element NewCode { get; private set; }
	}
}
