using System;

namespace GARRETRA.EG.DataAccess.Credentials
{
	public class PromptEventArgs : EventArgs
	{
	}
}
