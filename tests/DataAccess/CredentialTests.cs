/*
 * Tests of the credential manager's prompting. A handler on Prompt or DataSetPrompt answers each
 * request through the credentials dialog by filling its boxes and applying a dialog result, and
 * the tests check what the manager keeps and returns. User names go into a user table file, which
 * is reloaded to show which name is proposed later. Passwords must not be written to that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using GARRETRA.EG.DataAccess.Credentials;
using GARRETRA.EG.DataAccess.Credentials.Forms;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.DataAccess
{
	public class CredentialTests
	{
		[Fact]
		public void CredentialsAreAskedThroughTheDialogAndKeptPerPersistMode()
		{
			// A fresh user table and a server with a unique name keep state stored by other runs
			// out of the test.
			string table = Path.Combine(Path.GetTempPath(), "users-" + Guid.NewGuid().ToString("N") + ".xml");
			CredentialManager.LoadUserTable(table);
			Resource server = new Resource(ResourceType.Server, "Srv" + Guid.NewGuid().ToString("N"));
			List<PromptEventArgs> asked = new List<PromptEventArgs>();
			List<string> proposed = new List<string>();
			DialogResult answer = DialogResult.OK;
			// The handler captures answer, so changing it later switches the dialog between OK and
			// Cancel; the user name is typed with spaces, and the results show it trimmed.
			PromptEventHandler handler = delegate(object sender, PromptEventArgs e)
			{
				asked.Add(e);
				proposed.Add(e.Credentials.UserName);
				using (CredentialsDialog dialog = new CredentialsDialog(e))
				{
					dialog.UserNameBox.Text = " ann ";
					dialog.PasswordBox.Text = "pw" + asked.Count;
					dialog.Apply(answer);
				}
			};
			CredentialManager.Prompt += handler;
			try
			{
				// In Session mode the second request is served from memory without a prompt; a
				// retry prompts again, marks the request as a retry and proposes the stored name.
				CredentialManager.DefaultPersistMode = PersistMode.Session;
				UserPassCredentials first = CredentialManager.GetCredentials(server, false);
				Assert.Equal("ann", first.UserName);
				Assert.Equal("pw1", first.Password);
				Assert.Equal("pw1", CredentialManager.GetCredentials(server, false).Password);
				Assert.Single(asked);

				UserPassCredentials retried = CredentialManager.GetCredentials(server, true);
				Assert.True(asked[1].Retry);
				Assert.Equal("ann", proposed[1]);
				Assert.Equal("pw2", retried.Password);

				// In None mode nothing is kept, so the next request prompts again; once the dialog
				// is cancelled, the request returns null.
				CredentialManager.DefaultPersistMode = PersistMode.None;
				CredentialManager.GetCredentials(server, false);
				Assert.Equal(3, asked.Count);

				answer = DialogResult.Cancel;
				Assert.Null(CredentialManager.GetCredentials(server, false));

				// Reloading the table drops what the session held, yet the stored user name is
				// still proposed; the first proposal was null because no name was known then.
				CredentialManager.LoadUserTable(table);
				answer = DialogResult.OK;
				CredentialManager.GetCredentials(server, false);
				Assert.Equal(new[] { null, "ann", "ann", "ann", "ann" }, proposed);
				Assert.DoesNotContain("pw", File.ReadAllText(table));
			}
			finally
			{
				CredentialManager.Prompt -= handler;
				CredentialManager.DefaultPersistMode = PersistMode.Session;
				File.Delete(table);
			}
			// With the handler removed, nothing answers the retry, and it returns null.
			Assert.Null(CredentialManager.GetCredentials(server, true));
		}

		[Fact]
		public void DataSetPasswordGoesIntoTheRequestOnlyOnOK()
		{
			Resource data = new Resource(ResourceType.DataSet, "WORK.SECRET" + Guid.NewGuid().ToString("N"));
			// The handler also checks that the request asks for the Alter password.
			DataSetPromptEventHandler handler = delegate(object sender, DataSetPromptEventArgs e)
			{
				Assert.Equal(DataSetPassword.Alter, e.Password);
				using (CredentialsDialog dialog = new CredentialsDialog(e))
				{
					dialog.PasswordBox.Text = "alter!";
					dialog.Apply(DialogResult.OK);
				}
			};
			CredentialManager.DataSetPrompt += handler;
			try
			{
				Assert.Equal("alter!", CredentialManager.GetDataSetCredentials(data, DataSetPassword.Alter, false).Alter);
			}
			finally
			{
				CredentialManager.DataSetPrompt -= handler;
			}

			// Here the dialog is driven directly: Cancel sets the request's Cancel flag and keeps
			// the typed password out of the credentials.
			DataSetCredentials credentials = new DataSetCredentials();
			DataSetPromptEventArgs request = new DataSetPromptEventArgs(data, credentials, false, DataSetPassword.Alter);
			using (CredentialsDialog dialog = new CredentialsDialog(request))
			{
				dialog.PasswordBox.Text = "typed";
				dialog.Apply(DialogResult.Cancel);
			}
			Assert.True(request.Cancel);
			Assert.Null(credentials.Alter);
		}
	}
}
