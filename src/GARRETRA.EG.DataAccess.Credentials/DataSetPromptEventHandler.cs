using System;

namespace GARRETRA.EG.DataAccess.Credentials
{
	/// <summary>
	/// Handler of <see cref="CredentialManager.DataSetPrompt"/>.
	/// </summary>
	public delegate void DataSetPromptEventHandler(object sender, DataSetPromptEventArgs e);
}
