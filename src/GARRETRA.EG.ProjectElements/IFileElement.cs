using System.Collections.Specialized;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// An element whose content is a file on this machine.
	/// </summary>
	public interface IFileElement
	{
		/// <summary>The local file that holds the content.</summary>
		string LocalFilePath { get; }

		/// <summary>The content file and the files that come with it.</summary>
		StringCollection AllLocalFilePaths { get; }

		/// <summary>True when the content is kept in the project file rather than in a file of its own.</summary>
		bool Embedded { get; }
	}
}
