using System;
using System.Drawing;
using System.Windows.Forms;

namespace GARRETRA.EG.ProjectElementViews
{
	/// <summary>
	/// Stands in a tab for a result that is not on this computer yet (or data that does not exist):
	/// a title, a message and, when the result can be fetched, a Download button.
	/// </summary>
	public class DownloadStubControl : UserControl
	{
		private readonly Label m_Title;
		private readonly Label m_Message;
		private readonly Button m_Download;
		/// <summary>
		/// Kept apart from m_Download.Visible because a control reports Visible as false while its
		/// parent is not shown, so the getter would not return the value that was set.
		/// </summary>
		private bool m_DownloadVisible = true;

		/// <summary>
		/// Raised when the user clicks Download.
		/// </summary>
		public event EventHandler DownloadRequested;

		/// <summary>
		/// Creates the stub with the text for a result that has to be downloaded.
		/// </summary>
		public DownloadStubControl()
		{
			m_Title = new Label();
			m_Title.Dock = DockStyle.Top;
			m_Title.Height = 40;
			m_Title.TextAlign = ContentAlignment.BottomCenter;
			// Same family as the control's font, enlarged to 12 pt bold.
			m_Title.Font = new Font(Font.FontFamily, 12f, FontStyle.Bold);
			m_Title.Text = "This result is not on this computer";

			m_Message = new Label();
			m_Message.Dock = DockStyle.Top;
			m_Message.Height = 50;
			m_Message.TextAlign = ContentAlignment.MiddleCenter;
			m_Message.Text = "Click Download to copy the result from the server.";

			m_Download = new Button();
			m_Download.Text = "Download";
			m_Download.AutoSize = true;
			m_Download.Anchor = AnchorStyles.Top;
			m_Download.Click += delegate(object sender, EventArgs e)
			{
				// Null when no one has subscribed; the click is then ignored.
				if (DownloadRequested != null)
					DownloadRequested(this, EventArgs.Empty);
			};

			FlowLayoutPanel buttonRow = new FlowLayoutPanel();
			buttonRow.Dock = DockStyle.Top;
			buttonRow.Height = 40;
			buttonRow.FlowDirection = FlowDirection.TopDown;
			buttonRow.Controls.Add(m_Download);
			buttonRow.Resize += delegate(object sender, EventArgs e)
			{
				// Centres the button, since a top-down flow panel only places it at the left. For
				// example, a 300-pixel row and an 80-pixel button give a left margin of 110. The
				// value is clamped at 0 when the row is narrower than the button.
				m_Download.Margin = new Padding(Math.Max(0, (buttonRow.ClientSize.Width - m_Download.Width) / 2), 3, 3, 3);
			};

			BackColor = SystemColors.Window;
			// Top-docked controls stack in reverse order of adding, so the title, added last, ends
			// up topmost, above the message and then the button row.
			Controls.Add(buttonRow);
			Controls.Add(m_Message);
			Controls.Add(m_Title);
		}

		/// <summary>
		/// The heading shown at the top.
		/// </summary>
		public string Title
		{
			get { return m_Title.Text; }
			set { m_Title.Text = value; }
		}

		/// <summary>
		/// The explanation shown under the heading.
		/// </summary>
		public string Message
		{
			get { return m_Message.Text; }
			set { m_Message.Text = value; }
		}

		/// <summary>
		/// Whether the Download button is offered.
		/// </summary>
		public bool DownloadButtonVisible
		{
			get { return m_DownloadVisible; }
			set
			{
				m_DownloadVisible = value;
				m_Download.Visible = value;
			}
		}
	}
}
