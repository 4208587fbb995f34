/*
 * Lists the metadata profiles of the shared configuration and lets the user add, modify, delete
 * and activate them. Each list row carries its Provider in Tag, and the edit boxes are filled from
 * the selected row. Add, Modify and Delete first check the boxes through ReadFields, then edit the
 * configuration's case-insensitive Providers dictionary in place, save it and rebuild the list.
 * Set Active goes through the connect dialog, except for the null profile, which is activated
 * directly.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using GARRETRA.EG.SDS.Metadata;
using GARRETRA.EG.SDS.Model;

namespace GARRETRA.EG.SDS.Dialogs.ProfileManager
{
	/// <summary>
	/// Lists the metadata profiles and lets the user add, change, delete and connect them.
	/// Changes are written to the profiles file at once.
	/// </summary>
	public class ProfileManagerDlg : Form
	{
		/// <summary>
		/// The configuration object is shared, not copied: every edit here changes the Providers
		/// dictionary and default name that the rest of the program reads.
		/// </summary>
		private readonly MetadataConfiguration m_Configuration = MetadataHelper.Broker.MetadataConfiguration;
		private readonly ListView m_List = new ListView();
		private readonly TextBox m_Name = new TextBox();
		private readonly TextBox m_Host = new TextBox();
		private readonly TextBox m_Port = new TextBox();
		private readonly TextBox m_User = new TextBox();

		/// <summary>Creates the dialog.</summary>
		public ProfileManagerDlg()
		{
			Text = "Connection Profiles";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(460, 360);

			m_List.View = System.Windows.Forms.View.Details;
			m_List.FullRowSelect = true;
			m_List.HideSelection = false;
			m_List.MultiSelect = false;
			m_List.Location = new Point(12, 12);
			m_List.Size = new Size(436, 160);
			m_List.Columns.Add("Profile", 140);
			m_List.Columns.Add("Server", 150);
			m_List.Columns.Add("User", 80);
			m_List.Columns.Add("Active", 60);
			m_List.SelectedIndexChanged += OnSelect;
			Controls.Add(m_List);

			// Rows are 28 pixels apart; AddRow puts each label at x 12 and each box at x 100 with
			// width 228.
			ProviderConnectDlg.AddRow(this, "Name:", m_Name, 184);
			m_Host.Text = "localhost";
			ProviderConnectDlg.AddRow(this, "Host:", m_Host, 212);
			m_Port.Text = Provider.DefaultPort.ToString(CultureInfo.InvariantCulture);
			ProviderConnectDlg.AddRow(this, "Port:", m_Port, 240);
			ProviderConnectDlg.AddRow(this, "User:", m_User, 268);

			int left = 12;
			// The four buttons are 75 wide and 85 apart, so they land at x 12, 97, 182 and 267.
			foreach (Button b in new[] { NewButton("Add", OnAdd), NewButton("Modify", OnModify), NewButton("Delete", OnDelete), NewButton("Set Active", OnSetActive) })
			{
				b.Location = new Point(left, 320);
				left += 85;
			}
			// Close has no click handler; its Cancel result closes the form, and as CancelButton
			// it also answers Escape.
			Button close = NewButton("Close", null);
			close.DialogResult = DialogResult.Cancel;
			close.Location = new Point(373, 320);
			CancelButton = close;
			FillList();
		}

		private Button NewButton(string text, EventHandler click)
		{
			Button b = new Button { Text = text, Size = new Size(75, 25) };
			if (click != null)
			{
				b.Click += click;
			}
			Controls.Add(b);
			return b;
		}

		private Provider Selected
		{
			// MultiSelect is off, so at most one row is selected; the Tag was set to its Provider
			// in FillList.
			get { return m_List.SelectedItems.Count == 0 ? null : (Provider)m_List.SelectedItems[0].Tag; }
		}

		private void FillList()
		{
			m_List.Items.Clear();
			foreach (Provider p in m_Configuration.Providers.Values)
			{
				// The Active column shows "Connected" or "Yes" only on the active profile's row;
				// the null profile shows no server.
				ListViewItem item = new ListViewItem(new[] { p.Name, p is NullProvider ? string.Empty : p.Host + ":" + p.Port, p.User,
					p == m_Configuration.ActiveProvider ? (p.IsConnected ? "Connected" : "Yes") : string.Empty });
				item.Tag = p;
				m_List.Items.Add(item);
			}
		}

		private void OnSelect(object sender, EventArgs e)
		{
			Provider p = Selected;
			// Selecting the null profile leaves the boxes as they were.
			if (p != null && !(p is NullProvider))
			{
				m_Name.Text = p.Name;
				m_Host.Text = p.Host;
				m_Port.Text = p.Port.ToString(CultureInfo.InvariantCulture);
				m_User.Text = p.User;
			}
		}

		private bool ReadFields(out int port)
		{
			// "0", "70000" or "abc" are rejected here before the name and host are checked.
			if (!int.TryParse(m_Port.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out port) || port <= 0 || port > 65535)
			{
				MessageBox.Show(this, "The port must be a number from 1 to 65535.", Text);
				return false;
			}
			if (m_Name.Text.Trim().Length == 0 || m_Host.Text.Trim().Length == 0)
			{
				MessageBox.Show(this, "A profile needs a name and a host.", Text);
				return false;
			}
			return true;
		}

		private void OnAdd(object sender, EventArgs e)
		{
			int port;
			string name = m_Name.Text.Trim();
			if (!ReadFields(out port))
			{
				return;
			}
			// The dictionary ignores case, so an existing "Prod" also blocks "prod".
			if (m_Configuration.Providers.ContainsKey(name))
			{
				MessageBox.Show(this, "A profile named " + name + " exists already.", Text);
				return;
			}
			m_Configuration.Providers[name] = new Provider(name, m_Host.Text.Trim(), port, m_User.Text.Trim());
			SaveAndRefresh();
		}

		private void OnModify(object sender, EventArgs e)
		{
			int port;
			Provider p = Selected;
			if (p == null || p is NullProvider || !ReadFields(out port))
			{
				return;
			}
			string name = m_Name.Text.Trim();
			// Renaming a profile to its own name in another case is allowed; any other existing
			// name is refused.
			if (!string.Equals(name, p.Name, StringComparison.OrdinalIgnoreCase) && m_Configuration.Providers.ContainsKey(name))
			{
				MessageBox.Show(this, "A profile named " + name + " exists already.", Text);
				return;
			}
			// The dictionary key is the name, so the entry is removed under the old name before
			// the rename and the same object is re-added under the new one.
			m_Configuration.Providers.Remove(p.Name);
			// The saved default follows the rename.
			if (m_Configuration.DefaultProviderName == p.Name)
			{
				m_Configuration.DefaultProviderName = name;
			}
			p.Name = name;
			p.Host = m_Host.Text.Trim();
			p.Port = port;
			p.User = m_User.Text.Trim();
			m_Configuration.Providers[name] = p;
			SaveAndRefresh();
		}

		private void OnDelete(object sender, EventArgs e)
		{
			Provider p = Selected;
			if (p == null || p is NullProvider)
			{
				return;
			}
			if (p == m_Configuration.ActiveProvider)
			{
				MessageBox.Show(this, "The active profile cannot be deleted.", Text);
				return;
			}
			m_Configuration.Providers.Remove(p.Name);
			if (m_Configuration.DefaultProviderName == p.Name)
			{
				// The settings file is then written with an empty default.
				m_Configuration.DefaultProviderName = null;
			}
			SaveAndRefresh();
		}

		private void OnSetActive(object sender, EventArgs e)
		{
			Provider p = Selected;
			if (p == null)
			{
				return;
			}
			// Only the null profile is activated without asking for credentials; the connect
			// dialog activates any other profile.
			if (p is NullProvider)
			{
				MetadataHelper.SetActiveProvider(p);
			}
			else
			{
				using (ProviderConnectDlg dlg = new ProviderConnectDlg(p))
				{
					dlg.ShowDialog(this);
				}
			}
			// If the dialog was cancelled or the connection failed, the active profile is
			// unchanged and the default is not set.
			if (m_Configuration.ActiveProvider == p)
			{
				MetadataHelper.SetDefaultProvider(p);
			}
			FillList();
		}

		private void SaveAndRefresh()
		{
			// If saving fails, the changes stay in memory and the list still shows them.
			try
			{
				m_Configuration.Save();
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "The profiles could not be saved: " + ex.Message, Text);
			}
			FillList();
		}
	}
}
