using GARRETRA.Shared;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>A VBScript file of the project: an external file that is opened as text in the program editor.</summary>
	public class VBSFile : ExternalFile
	{
		/// <summary>Creates the element (used when reading a project file).</summary>
		protected VBSFile()
		{
		}

		/// <summary>Creates the element for the script file the decoder names.</summary>
		public VBSFile(DNADecoder decoder, ProjectCollection project) : base(decoder, ExternalFileType.VBScriptFile, project)
		{
		}
	}
}
