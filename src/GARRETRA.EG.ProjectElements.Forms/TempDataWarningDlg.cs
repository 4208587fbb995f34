using System;

namespace GARRETRA.EG.ProjectElements.Forms
{
	public class TempDataWarningDlg
	{
	}
}
