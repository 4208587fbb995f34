namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// The kind of content of an external file in the project.
	/// </summary>
	public enum ExternalFileType
	{
		PLAINTEXT,
		CODE,
		HTML_DUMP,
		REPORT_DUMP,
		PDF,
		RTF,
		FORMATTED,
		PROGRAM,
		VBATOOL,
		VBScriptFile
	}
}
