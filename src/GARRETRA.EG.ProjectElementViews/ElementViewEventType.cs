using System;

namespace GARRETRA.EG.ProjectElementViews
{
	/// <summary>
	/// The commands an element view hands to the main window (see MainForm.OnElementViewEvent).
	/// </summary>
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
