using System;

namespace GARRETRA.EG.ProjectElements
{
	public enum OpenAs
	{
		Auto,
		Code,
		Data,
		DataTable,
		Default,
		Excel,
		External,
		File,
		Frame,
		HTML,
		Html,
		Note,
		OpenAsData,
		OpenAsOnDemandLog,
		Pdf,
		PowerPoint,
		Project,
		Query,
		RichText,
		Text,
		VBScript,
		Word
	}
}
