using System;
using System.Drawing;
using System.Windows.Forms;
using GARRETRA.EG.SDS.Metadata;
using GARRETRA.EG.SDS.Model;

namespace GARRETRA.EG.SDS.Dialogs.ProfileManager
{
	/// <summary>
	/// Asks the user name and password of a metadata profile and connects it as the active profile.
	/// The dialog stays open after a failed attempt; Cancel leaves the active profile as it was.
	/// </summary>
	public class ProviderConnectDlg : Form
	{
		private readonly Provider m_Provider;
		private readonly TextBox m_User = new TextBox();
		private readonly TextBox m_Password = new TextBox();

		/// <summary>Creates the dialog for <paramref name="provider"/>.</summary>
		public ProviderConnectDlg(Provider provider)
		{
			if (provider == null)
			{
				throw new ArgumentNullException("provider");
			}
			m_Provider = provider;
			Text = "Connect to " + provider.Name;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(340, 150);

			AddRow(this, "Server:", new Label { Text = provider.Host + ":" + provider.Port, AutoSize = true }, 12);
			m_User.Text = provider.User;
			AddRow(this, "User:", m_User, 44);
			m_Password.UseSystemPasswordChar = true;
			AddRow(this, "Password:", m_Password, 76);

			Button connect = new Button { Text = "Connect", Location = new Point(168, 112), Size = new Size(75, 25) };
			connect.Click += OnConnect;
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(253, 112), Size = new Size(75, 25) };
			Controls.Add(connect);
			Controls.Add(cancel);
			AcceptButton = connect;
			CancelButton = cancel;
		}

		/// <summary>Adds a label and its field at height <paramref name="top"/>.</summary>
		internal static void AddRow(Control parent, string label, Control field, int top)
		{
			parent.Controls.Add(new Label { Text = label, Location = new Point(12, top + 3), AutoSize = true });
			field.Location = new Point(100, top);
			if (!(field is Label))
			{
				field.Width = 228;
			}
			parent.Controls.Add(field);
		}

		private void OnConnect(object sender, EventArgs e)
		{
			m_Provider.User = m_User.Text;
			m_Provider.Password = m_Password.Text;
			Cursor = Cursors.WaitCursor;
			try
			{
				MetadataHelper.SetActiveProvider(m_Provider);
				if (MetadataHelper.IsActiveProviderConnected)
				{
					DialogResult = DialogResult.OK;
				}
			}
			catch (MetadataException ex)
			{
				m_Provider.Password = string.Empty;
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}
	}
}
