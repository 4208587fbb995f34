using System;
using System.Drawing.Printing;

namespace GARRETRA.EG.Utilities
{
	/// <summary>
	/// Print commands of the view that has the focus.
	/// </summary>
	public interface IPrintCommands
	{
		/// <summary>Shows the page setup.</summary>
		void PageSetup();

		/// <summary>Prints the view with the given printer settings.</summary>
		void Print(PrinterSettings printerSettings);

		/// <summary>Shows the print preview.</summary>
		void PrintPreview();
	}
}
