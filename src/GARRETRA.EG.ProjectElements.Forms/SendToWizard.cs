using System;
using System.Windows.Forms;

namespace GARRETRA.EG.ProjectElements.Forms
{
	/// <summary>
	/// Settings of a send-to (e-mail) task: the recipients, subject and message of the mail that carries
	/// the task's element as its attachment, and whether the mail is sent as soon as the wizard closes.
	/// </summary>
	public class SendToWizard : Form
	{
		private readonly SendToTask m_Task;
		private readonly TextBox m_To = new TextBox();
		private readonly TextBox m_Cc = new TextBox();
		private readonly TextBox m_Subject = new TextBox();
		private readonly TextBox m_Message = new TextBox();
		private readonly CheckBox m_SendNow = new CheckBox();
		private readonly Button m_Ok;
		private bool m_ReadOnlyMode;

		/// <summary>Creates the wizard on the settings of <paramref name="task"/>.</summary>
		public SendToWizard(SendToTask task)
		{
			if (task == null)
			{
				throw new ArgumentNullException("task");
			}
			m_Task = task;
			DialogLayout.InitDialog(this, "Send To E-mail", 480, 330);
			TableLayoutPanel grid = DialogLayout.AddGrid(this);
			Element source = task.Source;
			DialogLayout.AddRow(grid, "Attachment:", new Label { Text = source != null ? source.Label : string.Empty, AutoSize = true }, false);
			DialogLayout.AddRow(grid, "&To:", m_To, false).Text = task.To;
			DialogLayout.AddRow(grid, "&Cc:", m_Cc, false).Text = task.Cc;
			DialogLayout.AddRow(grid, "&Subject:", m_Subject, false).Text = task.Subject;
			m_Message.Multiline = true;
			m_Message.ScrollBars = ScrollBars.Vertical;
			DialogLayout.AddRow(grid, "&Message:", m_Message, true).Text = task.Message;
			m_SendNow.Text = "Send the e-mail &now";
			m_SendNow.AutoSize = true;
			m_SendNow.Checked = true;
			DialogLayout.AddRow(grid, null, m_SendNow, false);

			FlowLayoutPanel buttons = DialogLayout.AddButtonRow(this);
			CancelButton = DialogLayout.AddButton(buttons, "Cancel", DialogResult.Cancel);
			m_Ok = DialogLayout.AddButton(buttons, "OK", DialogResult.None);
			m_Ok.Click += OnOk;
			AcceptButton = m_Ok;
		}

		/// <summary>True when the user may look at the settings but not change them (OK is then disabled).</summary>
		public bool ReadOnlyMode
		{
			get { return m_ReadOnlyMode; }
			set
			{
				m_ReadOnlyMode = value;
				m_To.ReadOnly = m_Cc.ReadOnly = m_Subject.ReadOnly = m_Message.ReadOnly = value;
				m_SendNow.Enabled = m_Ok.Enabled = !value;
			}
		}

		/// <summary>Shows the wizard; on OK the task holds the new settings.</summary>
		public DialogResult ShowWizard(IWin32Window owner)
		{
			return ShowDialog(owner);
		}

		private void OnOk(object sender, EventArgs e)
		{
			if (m_To.Text.Trim().Length == 0 || m_To.Text.IndexOf('@') < 0)
			{
				MessageBox.Show(this, "Enter at least one e-mail address in the To box.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			m_Task.To = m_To.Text.Trim();
			m_Task.Cc = m_Cc.Text.Trim();
			m_Task.Subject = m_Subject.Text;
			m_Task.Message = m_Message.Text;
			m_Task.SendMailNow = m_SendNow.Checked;
			DialogResult = DialogResult.OK;
		}
	}
}
