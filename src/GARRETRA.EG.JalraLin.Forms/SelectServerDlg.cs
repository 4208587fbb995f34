using System.Drawing;
using System.Windows.Forms;
using GARRETRA.EG.SDS.Model;

namespace GARRETRA.EG.JalraLin.Forms
{
	/// <summary>
	/// Asks for the server a program runs on, out of the servers the program knows.
	/// </summary>
	public class SelectServerDlg : Form
	{
		private readonly ListBox m_Servers = new ListBox();

		/// <summary>Builds the dialog with the list of servers.</summary>
		public SelectServerDlg()
		{
			Text = "Select Server";
			ClientSize = new Size(300, 260);
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			m_Servers.Dock = DockStyle.Fill;
			foreach (Server server in new Broker().Root.Servers)
			{
				m_Servers.Items.Add(server.Name);
			}
			FlowLayoutPanel buttons = DialogButtons.Create(this, "OK");
			Control accept = buttons.Controls["Accept"];
			accept.Enabled = false;
			m_Servers.SelectedIndexChanged += delegate { accept.Enabled = m_Servers.SelectedIndex >= 0; };
			m_Servers.DoubleClick += delegate { if (m_Servers.SelectedIndex >= 0) { DialogResult = DialogResult.OK; } };
			Controls.Add(m_Servers);
			Controls.Add(buttons);
		}

		/// <summary>The name of the chosen server; setting it selects that server (null when none is chosen).</summary>
		public string SelectedServer
		{
			get { return (string)m_Servers.SelectedItem; }
			set
			{
				m_Servers.SelectedIndex = -1;
				for (int i = 0; i < m_Servers.Items.Count; i++)
				{
					if (string.Equals((string)m_Servers.Items[i], value, System.StringComparison.OrdinalIgnoreCase))
						m_Servers.SelectedIndex = i;
				}
			}
		}
	}
}
