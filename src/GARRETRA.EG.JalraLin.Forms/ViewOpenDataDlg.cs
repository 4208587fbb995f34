using System;

namespace GARRETRA.EG.JalraLin.Forms
{
	public class ViewOpenDataDlg
	{
	}
}
