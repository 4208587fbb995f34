using System;

namespace GARRETRA.EG.ProjectElements
{
	public enum ExternalFileType
	{
		CODE,
		FORMATTED,
		HTML_DUMP,
		PDF,
		PLAINTEXT,
		PROGRAM,
		REPORT_DUMP,
		RTF,
		VBATOOL,
		VBScriptFile,
		garretraReport
	}
}
