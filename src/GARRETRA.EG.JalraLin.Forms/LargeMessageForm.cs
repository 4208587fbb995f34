using System.Drawing;
using System.Windows.Forms;

namespace GARRETRA.EG.JalraLin.Forms
{
	/// <summary>
	/// A message box for long texts: the message in a scrollable read-only box, with the buttons of a
	/// MessageBoxButtons value; ShowDialog returns the DialogResult of the button pressed.
	/// </summary>
	public class LargeMessageForm : Form
	{
		private readonly TextBox m_Message = new TextBox();
		private readonly FlowLayoutPanel m_Buttons = new FlowLayoutPanel();
		private MessageBoxButtons m_MessageBoxButtons;

		/// <summary>Builds the form with an OK button.</summary>
		public LargeMessageForm()
		{
			ClientSize = new Size(520, 320);
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			m_Message.Multiline = true;
			m_Message.ReadOnly = true;
			m_Message.ScrollBars = ScrollBars.Both;
			m_Message.WordWrap = true;
			m_Message.Dock = DockStyle.Fill;
			m_Buttons.FlowDirection = FlowDirection.RightToLeft;
			m_Buttons.Dock = DockStyle.Bottom;
			m_Buttons.Height = 36;
			Controls.Add(m_Message);
			Controls.Add(m_Buttons);
			MessageBoxButtons = MessageBoxButtons.OK;
		}

		/// <summary>The text shown.</summary>
		public string Message
		{
			get { return m_Message.Text; }
			set { m_Message.Text = value; }
		}

		/// <summary>The buttons offered, as in a message box.</summary>
		public MessageBoxButtons MessageBoxButtons
		{
			get { return m_MessageBoxButtons; }
			set
			{
				m_MessageBoxButtons = value;
				m_Buttons.Controls.Clear();
				DialogResult[] results;
				switch (value)
				{
					case MessageBoxButtons.OKCancel: results = new[] { DialogResult.OK, DialogResult.Cancel }; break;
					case MessageBoxButtons.YesNo: results = new[] { DialogResult.Yes, DialogResult.No }; break;
					case MessageBoxButtons.YesNoCancel: results = new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }; break;
					case MessageBoxButtons.RetryCancel: results = new[] { DialogResult.Retry, DialogResult.Cancel }; break;
					case MessageBoxButtons.AbortRetryIgnore: results = new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore }; break;
					default: results = new[] { DialogResult.OK }; break;
				}
				for (int i = results.Length - 1; i >= 0; i--)
				{
					Button button = new Button();
					button.Text = results[i].ToString();
					button.DialogResult = results[i];
					m_Buttons.Controls.Add(button);
				}
				AcceptButton = (Button)m_Buttons.Controls[m_Buttons.Controls.Count - 1];
				CancelButton = (Button)m_Buttons.Controls[0];
			}
		}
	}
}
