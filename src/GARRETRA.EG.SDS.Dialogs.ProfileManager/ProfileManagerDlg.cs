using System;

namespace GARRETRA.EG.SDS.Dialogs.ProfileManager
{
	public class ProfileManagerDlg
	{
	}
}
