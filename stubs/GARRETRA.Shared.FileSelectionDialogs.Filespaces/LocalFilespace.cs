// Stand-in for the maker's GARRETRA.Shared library: LocalFilespace, the files of this computer (browsed with the
// system's own open and save dialogs).
using System;

namespace GARRETRA.Shared.FileSelectionDialogs.Filespaces
{
	/// <summary>
	/// The files of this computer; the file dialogs browse it with WinForms' OpenFileDialog and SaveFileDialog.
	/// </summary>
	public class LocalFilespace : Filespace
	{
		/// <summary>The name used in location descriptors.</summary>
		internal const string FilespaceName = "Local Computer";

		/// <summary>"Local Computer".</summary>
		public override string Name
		{
			get { return FilespaceName; }
		}
	}
}
