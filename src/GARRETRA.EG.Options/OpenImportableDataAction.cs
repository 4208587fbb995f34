using System;

namespace GARRETRA.EG.Options
{
	/// <summary>
	/// What opening an importable data file (text, spreadsheet, ...) does.
	/// </summary>
	public enum OpenImportableDataAction
	{
		/// <summary>Add the file (or the chosen sheets) to the project as data.</summary>
		CopyIntoProject,
		/// <summary>Open only data the servers can read directly; other files go through the import task.</summary>
		OnlyOpenMetadataCompatable
	}
}
