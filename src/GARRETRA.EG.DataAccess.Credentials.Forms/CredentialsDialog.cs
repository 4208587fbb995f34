using System;

namespace GARRETRA.EG.DataAccess.Credentials.Forms
{
	public class CredentialsDialog
	{
	}
}
