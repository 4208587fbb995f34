using System;
using System.Drawing;
using System.Windows.Forms;
using log4net;

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// Lays the docked views into the main window's dock panels and opens, hides and restores them.
	/// The project view docks on the left, the tools (task list, GARRETRA folders, server list, prompts,
	/// as tabs in that order) on the right, the task status under the content area. A hidden view leaves
	/// a button on the auto-hide strip of its side that opens it again.
	/// </summary>
	public class DockingManager
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(DockingManager));

		private const int DefaultSideWidth = 260;
		private const int DefaultStatusHeight = 150;
		private static readonly string[] s_RoleTitles = { "Project", "Task Status", "Tools" };
		private static readonly string[] s_ToolTitles = { "Task List", "GARRETRA Folders", "Server List", "Prompt Manager" };

		private readonly SplitContainer m_Left;
		private readonly SplitContainer m_Center;
		private readonly SplitContainer m_Right;
		private readonly ToolStrip m_AutoHideLeft;
		private readonly ToolStrip m_AutoHideRight;
		private readonly Splitter m_SplitterLeft;
		private readonly Splitter m_SplitterRight;
		private readonly TabControl m_ToolsTabs = new TabControl();
		private readonly DockingPanel[] m_ToolPanels = new DockingPanel[s_ToolTitles.Length];
		private readonly Panel[] m_Hosts = new Panel[3];
		private readonly Control[] m_RoleViews = new Control[3];
		private readonly bool[] m_Shown = { true, true, true };
		private bool m_WorkspaceMaximized;
		private int m_StatusHeight;

		/// <summary>
		/// Takes the main window's dock panels, auto-hide strips and splitters, and docks them:
		/// left and right docks at the sides, the content area (center Panel1) filling the rest
		/// above the status area (center Panel2).
		/// </summary>
		public DockingManager(SplitContainer left, SplitContainer center, SplitContainer right,
			ToolStrip autoHideLeft, ToolStrip autoHideRight, Splitter splitterLeft, Splitter splitterRight)
		{
			m_Left = left;
			m_Center = center;
			m_Right = right;
			m_AutoHideLeft = autoHideLeft;
			m_AutoHideRight = autoHideRight;
			m_SplitterLeft = splitterLeft;
			m_SplitterRight = splitterRight;

			m_Left.Dock = DockStyle.Left;
			m_Left.Orientation = Orientation.Horizontal;
			m_Left.Panel2Collapsed = true;
			m_Right.Dock = DockStyle.Right;
			m_Right.Orientation = Orientation.Horizontal;
			m_Right.Panel2Collapsed = true;
			m_Center.Dock = DockStyle.Fill;
			m_Center.Orientation = Orientation.Horizontal;
			m_Center.FixedPanel = FixedPanel.Panel2;
			m_Center.SizeChanged += ApplyStatusHeight;
			m_SplitterLeft.Dock = DockStyle.Left;
			m_SplitterRight.Dock = DockStyle.Right;
			m_AutoHideLeft.Dock = DockStyle.Left;
			m_AutoHideRight.Dock = DockStyle.Right;
			m_AutoHideLeft.Visible = false;
			m_AutoHideRight.Visible = false;
			m_Left.Width = DefaultSideWidth;
			m_Right.Width = DefaultSideWidth;

			m_ToolsTabs.Dock = DockStyle.Fill;
			for (int i = 0; i < s_ToolTitles.Length; i++)
			{
				m_ToolPanels[i] = new DockingPanel();
				m_ToolPanels[i].Dock = DockStyle.Fill;
				TabPage page = new TabPage(s_ToolTitles[i]);
				page.Controls.Add(m_ToolPanels[i]);
				m_ToolsTabs.TabPages.Add(page);
			}

			m_Hosts[(int)DockingRole.Project] = CreateHost(DockingRole.Project, new DockingPanel(), m_Left.Panel1);
			m_Hosts[(int)DockingRole.Status] = CreateHost(DockingRole.Status, new DockingPanel(), m_Center.Panel2);
			m_Hosts[(int)DockingRole.Tools] = CreateHost(DockingRole.Tools, m_ToolsTabs, m_Right.Panel1);
		}

		#region Views

		/// <summary>
		/// Puts the views in their places: the project tree in the project dock; the task list, the GARRETRA
		/// folders, the server list and the prompts as the tabs 0 to 3 of the tools dock; the task status
		/// under the content area.
		/// </summary>
		public void InitializeViews(Control projectView, Control taskListView, Control foldersView,
			Control serverView, Control statusView, Control promptsView)
		{
			m_RoleViews[(int)DockingRole.Project] = AddView(HostPanel(DockingRole.Project), projectView);
			m_RoleViews[(int)DockingRole.Status] = AddView(HostPanel(DockingRole.Status), statusView);
			Control[] tools = { taskListView, foldersView, serverView, promptsView };
			for (int i = 0; i < tools.Length; i++)
			{
				AddView(m_ToolPanels[i], tools[i]);
			}
			ResetView();
		}

		/// <summary>
		/// Shows a message over the tools tab of the given index (1: GARRETRA folders, 2: servers) while its
		/// view loads; an empty message uncovers the view. May be called from any thread.
		/// </summary>
		public void SetLoadingStatus(int index, string message)
		{
			if (index < 0 || index >= m_ToolPanels.Length)
				throw new ArgumentOutOfRangeException("index");

			DockingPanel panel = m_ToolPanels[index];
			if (panel.IsDisposed)
				return;
			if (panel.InvokeRequired)
			{
				panel.BeginInvoke(new Action<int, string>(SetLoadingStatus), index, message);
				return;
			}
			panel.Message = message ?? string.Empty;
		}

		/// <summary>Selects a tab of the tools dock (0: task list, 1: GARRETRA folders, 2: server list, 3: prompts).</summary>
		public void ActivateToolsTab(int index)
		{
			m_ToolsTabs.SelectedIndex = index;
			FocusRole(DockingRole.Tools);
		}

		/// <summary>The docked view that holds the focus, or null when the focus is elsewhere.</summary>
		public Control ControlWithFocus
		{
			get
			{
				int role = RoleWithFocus();
				if (role < 0)
					return null;
				return role == (int)DockingRole.Tools ? ToolView(m_ToolsTabs.SelectedIndex) : m_RoleViews[role];
			}
		}

		#endregion

		#region Open, hide, maximize

		/// <summary>Shows a docked view (also when hidden or when the workspace is maximized) and focuses it.</summary>
		public void OpenDockingPanel(DockingRole role)
		{
			if (m_WorkspaceMaximized)
				WorkspaceMaximized = false;
			SetShown(role, true);
			FocusRole(role);
		}

		/// <summary>
		/// True while the docked views are hidden and the content area has the whole window;
		/// setting it back to false shows the views that were open before.
		/// </summary>
		public bool WorkspaceMaximized
		{
			get { return m_WorkspaceMaximized; }
			set
			{
				if (value == m_WorkspaceMaximized)
					return;
				m_WorkspaceMaximized = value;
				for (int role = 0; role < m_Shown.Length; role++)
				{
					ApplyShown((DockingRole)role, !value && m_Shown[role]);
				}
			}
		}

		/// <summary>
		/// Moves the focus to the next (or previous) visible docked view: project, tools, status.
		/// </summary>
		public void CycleNextDockingWindow(bool forwards)
		{
			int count = m_Hosts.Length;
			int current = RoleWithFocus();
			int role = current < 0 ? (forwards ? count - 1 : 0) : current;
			for (int step = 0; step < count; step++)
			{
				role = (role + (forwards ? 1 : count - 1)) % count;
				if (m_Hosts[role].Visible && !m_WorkspaceMaximized && m_Shown[role])
				{
					FocusRole((DockingRole)role);
					return;
				}
			}
		}

		/// <summary>Back to the default layout: every view shown at its default size, the task list in front.</summary>
		public void ResetView()
		{
			m_WorkspaceMaximized = false;
			for (int role = 0; role < m_Shown.Length; role++)
			{
				SetShown((DockingRole)role, true);
			}
			m_Left.Width = DefaultSideWidth;
			m_Right.Width = DefaultSideWidth;
			SetStatusHeight(DefaultStatusHeight);
			m_ToolsTabs.SelectedIndex = 0;
		}

		#endregion

		#region Persistence

		/// <summary>Writes the layout of the docked views into the settings.</summary>
		public void GetPersistenceSettings(Settings settings)
		{
			settings.LeftDockWidth = m_Left.Width;
			settings.RightDockWidth = m_Right.Width;
			settings.StatusDockHeight = m_Center.Panel2Collapsed ? 0 : m_Center.Panel2.Height;
			settings.DockedViewsShown = (bool[])m_Shown.Clone();
			settings.WorkspaceMaximized = m_WorkspaceMaximized;
		}

		/// <summary>Restores the layout of the docked views from the settings (zero sizes keep the defaults).</summary>
		public void SetPersistenceSettings(Settings settings)
		{
			if (settings.LeftDockWidth > 0)
				m_Left.Width = settings.LeftDockWidth;
			if (settings.RightDockWidth > 0)
				m_Right.Width = settings.RightDockWidth;
			if (settings.StatusDockHeight > 0)
				SetStatusHeight(settings.StatusDockHeight);
			bool[] shown = settings.DockedViewsShown;
			for (int role = 0; role < m_Shown.Length; role++)
			{
				SetShown((DockingRole)role, shown == null || role >= shown.Length || shown[role]);
			}
			WorkspaceMaximized = settings.WorkspaceMaximized;
		}

		#endregion

		#region Helpers

		private Panel CreateHost(DockingRole role, Control content, Control parent)
		{
			Panel host = new Panel();
			host.Dock = DockStyle.Fill;
			ToolStrip header = new ToolStrip();
			header.GripStyle = ToolStripGripStyle.Hidden;
			header.Dock = DockStyle.Top;
			header.Items.Add(new ToolStripLabel(s_RoleTitles[(int)role]));
			ToolStripButton hide = new ToolStripButton("x");
			hide.Alignment = ToolStripItemAlignment.Right;
			hide.ToolTipText = "Hide";
			hide.Click += delegate { SetShown(role, false); };
			header.Items.Add(hide);
			content.Dock = DockStyle.Fill;
			host.Controls.Add(content);
			host.Controls.Add(header);
			parent.Controls.Add(host);
			return host;
		}

		private DockingPanel HostPanel(DockingRole role)
		{
			foreach (Control c in m_Hosts[(int)role].Controls)
			{
				if (c is DockingPanel)
					return (DockingPanel)c;
			}
			return null;
		}

		private static Control AddView(DockingPanel panel, Control view)
		{
			if (view != null)
			{
				view.Dock = DockStyle.Fill;
				panel.Controls.Add(view);
			}
			return view;
		}

		private Control ToolView(int index)
		{
			if (index < 0)
				return null;
			foreach (Control c in m_ToolPanels[index].Controls)
			{
				if (!(c is Label))
					return c;
			}
			return null;
		}

		private int RoleWithFocus()
		{
			for (int role = 0; role < m_Hosts.Length; role++)
			{
				if (m_Hosts[role].ContainsFocus)
					return role;
			}
			return -1;
		}

		private void FocusRole(DockingRole role)
		{
			Control view = role == DockingRole.Tools ? ToolView(m_ToolsTabs.SelectedIndex) : m_RoleViews[(int)role];
			if (view != null && view.CanFocus)
				view.Focus();
		}

		private void SetShown(DockingRole role, bool shown)
		{
			m_Shown[(int)role] = shown;
			ApplyShown(role, shown && !m_WorkspaceMaximized);

			ToolStrip strip = role == DockingRole.Project ? m_AutoHideLeft : m_AutoHideRight;
			string name = "Show" + role;
			ToolStripItem button = strip.Items[name];
			if (!shown && button == null && !m_WorkspaceMaximized)
			{
				button = new ToolStripButton(s_RoleTitles[(int)role]);
				button.Name = name;
				button.Click += delegate { OpenDockingPanel(role); };
				strip.Items.Add(button);
			}
			else if (shown && button != null)
			{
				strip.Items.Remove(button);
				button.Dispose();
			}
			strip.Visible = strip.Items.Count > 0;
		}

		private void ApplyShown(DockingRole role, bool visible)
		{
			switch (role)
			{
				case DockingRole.Project:
					m_Left.Visible = visible;
					m_SplitterLeft.Visible = visible;
					break;
				case DockingRole.Tools:
					m_Right.Visible = visible;
					m_SplitterRight.Visible = visible;
					break;
				default:
					m_Center.Panel2Collapsed = !visible;
					break;
			}
			_logger.DebugFormat("Docked view {0} {1}", role, visible ? "shown" : "hidden");
		}

		private void SetStatusHeight(int height)
		{
			m_StatusHeight = height;
			ApplyStatusHeight(m_Center, EventArgs.Empty);
		}

		private void ApplyStatusHeight(object sender, EventArgs e)
		{
			// Applied once the center panel is tall enough; it keeps the height (FixedPanel.Panel2) afterwards.
			int distance = m_Center.Height - m_Center.SplitterWidth - m_StatusHeight;
			if (m_StatusHeight > 0 && distance >= m_Center.Panel1MinSize + 50)
			{
				m_Center.SplitterDistance = distance;
				m_StatusHeight = 0;
			}
		}

		#endregion
	}
}
