using System;

namespace GARRETRA.EG.DataAccess.Credentials
{
	/// <summary>
	/// Handler of <see cref="CredentialManager.Prompt"/>.
	/// </summary>
	public delegate void PromptEventHandler(object sender, PromptEventArgs e);
}
