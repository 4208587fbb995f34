using System;
using System.Windows.Forms;

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// The application: its start and the statics the main window reads.
	/// </summary>
	public static class App
	{
		/// <summary>
		/// The start of the program.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
		}
	}
}
