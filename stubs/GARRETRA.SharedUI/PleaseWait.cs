// Stand-in for the maker's GARRETRA.SharedUI library: PleaseWait, a small window shown while a long operation runs.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GARRETRA.SharedUI
{
	/// <summary>
	/// A "please wait" window with a message; it appears after <see cref="ShowDelay"/> milliseconds unless closed before.
	/// </summary>
	public class PleaseWait : Form
	{
		private readonly Label m_Message = new Label();
		private readonly Button m_Cancel = new Button();
		private readonly Timer m_Delay = new Timer();
		private IWin32Window m_Owner;

		/// <summary>Creates the window (message "Please wait...", a Cancel button, shown after 500 ms).</summary>
		public PleaseWait()
		{
			Text = "Please Wait";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ControlBox = MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			ClientSize = new Size(340, 90);
			m_Message.Text = "Please wait...";
			m_Message.SetBounds(12, 12, 316, 40);
			m_Cancel.Text = "Cancel";
			m_Cancel.SetBounds(253, 58, 75, 25);
			m_Cancel.Click += delegate { Close(); };
			Controls.AddRange(new Control[] { m_Message, m_Cancel });
			ShowDelay = 500;
			m_Delay.Tick += delegate { m_Delay.Stop(); if (!IsDisposed) { base.Show(m_Owner); } };
		}

		/// <summary>The message shown.</summary>
		public string MessageText
		{
			get { return m_Message.Text; }
			set { m_Message.Text = value; }
		}

		/// <summary>Whether the Cancel button (which closes the window) is shown.</summary>
		public bool ShowCancelButton
		{
			get { return m_Cancel.Visible; }
			set { m_Cancel.Visible = value; }
		}

		/// <summary>The milliseconds before the window appears (0: at once).</summary>
		public int ShowDelay { get; set; }

		/// <summary>Shows the window over <paramref name="owner"/>, after the delay.</summary>
		public new void Show(IWin32Window owner)
		{
			m_Owner = owner;
			if (ShowDelay <= 0)
			{
				base.Show(owner);
			}
			else
			{
				m_Delay.Interval = ShowDelay;
				m_Delay.Start();
			}
		}

		/// <summary>Stops a pending show.</summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			m_Delay.Stop();
			base.OnFormClosed(e);
		}

		/// <summary>Releases the timer.</summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_Delay.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
