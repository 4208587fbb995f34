/*
 * Builds a modal dialog for one of two requests, a server's user name and password or a data set
 * password, and hands the answer back through that request. Each constructor stores only its own
 * request and then calls Build, which lays out the message, fields and buttons. When the form
 * closes, OnFormClosed passes DialogResult to Apply, which writes the typed text into whichever
 * request is set and sets its Cancel flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GARRETRA.EG.DataAccess.Credentials.Forms
{
	/// <summary>
	/// Asks for the user name and password of a server, or for the password of a protected
	/// data set, and writes the answer into the request it was made for.
	/// </summary>
	public class CredentialsDialog : Form
	{
		/// <summary>
		/// Exactly one of these two is set, by the constructor used; Apply tells the two kinds
		/// apart by which one is null.
		/// </summary>
		private readonly PromptEventArgs m_Prompt;
		private readonly DataSetPromptEventArgs m_DataSetPrompt;
		private readonly TextBox m_UserName = new TextBox();
		private readonly TextBox m_Password = new TextBox();

		/// <summary>
		/// Creates the dialog asking for a server's user name and password.
		/// </summary>
		public CredentialsDialog(PromptEventArgs e)
		{
			if (e == null)
			{
				throw new ArgumentNullException("e");
			}
			m_Prompt = e;
			// Proposes the user name already in the request, such as one remembered from an
			// earlier session.
			m_UserName.Text = e.Credentials.UserName ?? string.Empty;
			Build(string.Format("Enter your user name and password for {0}.", e.Resource.Name), e.Retry, true);
		}

		/// <summary>
		/// Creates the dialog asking for a data set password.
		/// </summary>
		public CredentialsDialog(DataSetPromptEventArgs e)
		{
			if (e == null)
			{
				throw new ArgumentNullException("e");
			}
			m_DataSetPrompt = e;
			// Names the password level asked for in upper case, for example an enum value Alter
			// shown as ALTER.
			Build(string.Format("Enter the {0} password of the data set {1}.", e.Password.ToString().ToUpperInvariant(), e.Resource.Name), e.Retry, false);
		}

		internal TextBox UserNameBox
		{
			get { return m_UserName; }
		}

		internal TextBox PasswordBox
		{
			get { return m_Password; }
		}

		private void Build(string message, bool retry, bool askUserName)
		{
			Text = "Credentials";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;

			TableLayoutPanel table = new TableLayoutPanel();
			table.AutoSize = true;
			table.ColumnCount = 2;
			table.Padding = new Padding(10);
			table.Dock = DockStyle.Fill;

			// On a retry the refusal is stated before the request itself.
			if (retry)
			{
				message = "The credentials were not accepted. " + message;
			}
			Label prompt = new Label();
			prompt.Text = message;
			prompt.AutoSize = true;
			// A height of 0 leaves the height unbounded, so long text wraps at 360 pixels and the
			// label grows downwards.
			prompt.MaximumSize = new Size(360, 0);
			prompt.Margin = new Padding(3, 3, 3, 10);
			table.Controls.Add(prompt, 0, 0);
			table.SetColumnSpan(prompt, 2);

			if (askUserName)
			{
				AddField(table, "&User name:", m_UserName);
			}
			m_Password.UseSystemPasswordChar = true;
			AddField(table, "&Password:", m_Password);

			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.FlowDirection = FlowDirection.RightToLeft;
			buttons.AutoSize = true;
			buttons.Dock = DockStyle.Fill;
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			table.Controls.Add(buttons);
			table.SetColumnSpan(buttons, 2);

			Controls.Add(table);
			AcceptButton = ok;
			CancelButton = cancel;
			// Focus goes where typing is needed first: the user name box when it is shown and
			// empty, otherwise the password box.
			ActiveControl = askUserName && m_UserName.Text.Length == 0 ? m_UserName : m_Password;
		}

		private static void AddField(TableLayoutPanel table, string label, TextBox box)
		{
			Label caption = new Label();
			caption.Text = label;
			caption.AutoSize = true;
			caption.Anchor = AnchorStyles.Left;
			box.Width = 220;
			table.Controls.Add(caption);
			table.Controls.Add(box);
		}

		/// <summary>
		/// Writes the answer into the request: the credentials and Cancel cleared on OK,
		/// Cancel set otherwise.
		/// </summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Runs for every way of closing, so a result other than OK marks the request as
			// cancelled.
			Apply(DialogResult);
			base.OnFormClosed(e);
		}

		internal void Apply(DialogResult result)
		{
			bool ok = result == DialogResult.OK;
			if (m_Prompt != null)
			{
				if (ok)
				{
					// Only the user name is trimmed; spaces typed in the password are kept.
					m_Prompt.Credentials.UserName = m_UserName.Text.Trim();
					m_Prompt.Credentials.Password = m_Password.Text;
				}
				m_Prompt.Cancel = !ok;
			}
			else
			{
				if (ok)
				{
					// The single password box fills only Alter.
					m_DataSetPrompt.Credentials.Alter = m_Password.Text;
				}
				m_DataSetPrompt.Cancel = !ok;
			}
		}
	}
}
