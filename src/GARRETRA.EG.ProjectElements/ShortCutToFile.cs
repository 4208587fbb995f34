namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A shortcut in a flow to a file of the project.
	/// </summary>
	public class ShortCutToFile : ShortCutToElement
	{
		/// <summary>Creates the element (used when reading a project file).</summary>
		protected ShortCutToFile()
		{
		}

		/// <summary>Creates a shortcut to the file, in the given container.</summary>
		public ShortCutToFile(ExternalFile file, string container) : base(file, container)
		{
		}

		/// <summary>The kind of content of the file.</summary>
		public ExternalFileType ExternalFileType
		{
			get
			{
				ExternalFile file = ReferenceElement as ExternalFile;
				return file == null ? ExternalFileType.PLAINTEXT : file.ExternalFileType;
			}
		}
	}
}
