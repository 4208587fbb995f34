using System;

namespace GARRETRA.EG.DataAccess.Credentials
{
	public static class CredentialManager
	{
	}
}
