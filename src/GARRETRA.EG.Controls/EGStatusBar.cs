using System;
using System.Drawing;
using System.Windows.Forms;
using GARRETRA.EG.SDS.Metadata;
using GARRETRA.EG.SDS.Model;

namespace GARRETRA.EG.Controls
{
	/// <summary>
	/// The main window's status bar: the message, the task status (details), the editor caret,
	/// the user's functions and the repository (profile and user) panels.
	/// </summary>
	public class EGStatusBar : StatusStrip
	{
		private readonly ToolStripStatusLabel m_Message = new ToolStripStatusLabel();
		private readonly ToolStripStatusLabel m_Details = new ToolStripStatusLabel();
		private readonly ToolStripStatusLabel m_Caret = new ToolStripStatusLabel();
		private readonly ToolStripStatusLabel m_Functions = new ToolStripStatusLabel();
		private readonly ToolStripStatusLabel m_Repository = new ToolStripStatusLabel();
		private string m_MessageText = string.Empty;
		private string m_DefaultMessage = string.Empty;
		private bool m_UserIsRestricted;

		/// <summary>
		/// Creates the status bar; the functions panel (all or restricted functions) is shown when asked.
		/// </summary>
		public EGStatusBar(bool showFunctionsPanel)
		{
			this.ShowItemToolTips = true;
			this.m_Message.Spring = true;
			this.m_Message.TextAlign = ContentAlignment.MiddleLeft;
			this.m_Details.ImageAlign = ContentAlignment.MiddleLeft;
			this.m_Details.ToolTipText = "Show the task status";
			this.m_Functions.Visible = showFunctionsPanel;
			this.m_Repository.ImageAlign = ContentAlignment.MiddleLeft;
			foreach (ToolStripStatusLabel panel in new[] { this.m_Details, this.m_Caret, this.m_Functions, this.m_Repository })
			{
				panel.BorderSides = ToolStripStatusLabelBorderSides.Left;
			}
			this.m_Details.Click += (s, e) => this.DetailsPanelClicked?.Invoke(this, e);
			this.m_Functions.Click += (s, e) => this.FunctionsPanelClicked?.Invoke(this, e);
			this.m_Repository.Click += (s, e) => this.RepositoryPanelClicked?.Invoke(this, e);
			this.Items.AddRange(new ToolStripItem[] { this.m_Message, this.m_Details, this.m_Caret, this.m_Functions, this.m_Repository });
			this.UserIsRestricted = false;
			this.UpdateStatusBarRepositoryPanelNotConnected();
		}

		/// <summary>
		/// Raised when the task status (details) panel is clicked.
		/// </summary>
		public event EventHandler DetailsPanelClicked;

		/// <summary>
		/// Raised when the functions panel is clicked.
		/// </summary>
		public event EventHandler FunctionsPanelClicked;

		/// <summary>
		/// Raised when the repository panel is clicked.
		/// </summary>
		public event EventHandler RepositoryPanelClicked;

		/// <summary>
		/// The message shown while no other message is set.
		/// </summary>
		public string DefaultMessage
		{
			get { return this.m_DefaultMessage; }
			set
			{
				this.m_DefaultMessage = value ?? string.Empty;
				this.ShowMessage();
			}
		}

		/// <summary>
		/// The current message; an empty message shows the default one.
		/// </summary>
		public string MessageText
		{
			get { return this.m_MessageText; }
			set
			{
				this.m_MessageText = value ?? string.Empty;
				this.ShowMessage();
			}
		}

		/// <summary>
		/// The task status text (the items running), shown in the details panel.
		/// </summary>
		public string StatusMessage
		{
			get { return this.m_Details.Text; }
			set { this.m_Details.Text = value ?? string.Empty; }
		}

		/// <summary>
		/// The image of the details panel.
		/// </summary>
		public Image StatusImage
		{
			get { return this.m_Details.Image; }
			set { this.m_Details.Image = value; }
		}

		/// <summary>
		/// The editor's caret position text; empty when no editor is active.
		/// </summary>
		public string Caret
		{
			get { return this.m_Caret.Text; }
			set { this.m_Caret.Text = value ?? string.Empty; }
		}

		/// <summary>
		/// Shows or hides the repository panel.
		/// </summary>
		public bool ShowRepositoryPanel
		{
			get { return this.m_Repository.Visible; }
			set { this.m_Repository.Visible = value; }
		}

		/// <summary>
		/// The icon of the repository panel.
		/// </summary>
		public Icon RepositoryIcon
		{
			set { this.m_Repository.Image = value == null ? null : value.ToBitmap(); }
		}

		/// <summary>
		/// True when the user lacks some roles: the functions panel says that functions are restricted.
		/// </summary>
		public bool UserIsRestricted
		{
			get { return this.m_UserIsRestricted; }
			set
			{
				this.m_UserIsRestricted = value;
				this.m_Functions.Text = value ? "Restricted functions" : "All functions";
				this.m_Functions.ToolTipText = value
					? "Some functions are not available to you. Click for details."
					: "All functions are available to you.";
			}
		}

		/// <summary>
		/// Shows the connected repository: the active profile and its user.
		/// </summary>
		public void UpdateStatusBarRepositoryPanel()
		{
			Provider provider = MetadataHelper.Broker.MetadataConfiguration.ActiveProvider;
			this.m_Repository.Text = string.IsNullOrEmpty(provider.User) ? provider.Name : string.Format("{0} ({1})", provider.Name, provider.User);
			this.m_Repository.ToolTipText = string.Format("Connected to the repository {0}", this.m_Repository.Text);
		}

		/// <summary>
		/// Shows that no repository is connected.
		/// </summary>
		public void UpdateStatusBarRepositoryPanelNotConnected()
		{
			this.m_Repository.Text = "Not connected";
			this.m_Repository.ToolTipText = "No repository is connected. Click to choose a profile.";
		}

		private void ShowMessage()
		{
			this.m_Message.Text = this.m_MessageText.Length > 0 ? this.m_MessageText : this.m_DefaultMessage;
		}
	}
}
