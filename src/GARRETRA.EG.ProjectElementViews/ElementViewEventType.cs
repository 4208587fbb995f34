using System;

namespace GARRETRA.EG.ProjectElementViews
{
	public enum ElementViewEventType
	{
		ChangeServerForCodeTask,
		ExportAs,
		Properties,
		RunElement,
		RunSelectedCode,
		Save,
		SaveAs,
		SendToExcel,
		SendToMail,
		SendToPowerPoint,
		SendToSystemViewer,
		SendToWord
	}
}
