using GARRETRA.Shared.FileSelectionDialogs.Utilities;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// An element whose content can be written to a file.
	/// </summary>
	public interface IExportable
	{
		/// <summary>The file extension of the exported content, without the dot.</summary>
		string DefaultExtension { get; }

		/// <summary>The file name proposed for the export.</summary>
		string DefaultFileName { get; }

		/// <summary>Writes the content to the given path.</summary>
		void Export(SaveAsPath path);
	}
}
