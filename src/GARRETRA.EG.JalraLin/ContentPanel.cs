using System;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;
using GARRETRA.EG.ProjectElements;

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// A tile of the content area: a header (the title with its drop-down of recent items, and buttons to
	/// show the process flow, mark the tile as the selected workspace and close it) over tabs that show
	/// ContentViewPanels. Neighbouring panels with the same title and group role share one tab
	/// (a TabPageContentGroup, "Output Data (2)") and are switched from the panel's group tool strip.
	/// A panel's view is loaded when its tab is first shown, unless SuspendElementLoading is set.
	/// The panels belong to the main window: removing them from a tile does not close them.
	/// </summary>
	public class ContentPanel : UserControl
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(ContentPanel));

		private readonly ToolStripDropDownButton m_HeaderButton = new ToolStripDropDownButton();
		private readonly ToolStripButton m_WorkspaceButton = new ToolStripButton("Selected Workspace");
		private readonly ToolStripButton m_CloseButton = new ToolStripButton("x");
		private readonly TabControl m_Tabs = new TabControl();
		private readonly List<ContentViewPanel> m_Panels = new List<ContentViewPanel>();
		private Element m_BaseElement;
		private Splitter m_SplitterBefore;
		private bool m_SuspendElementLoading;
		private bool m_SelectedWorkspace;
		private bool m_Filling;

		/// <summary>The last panel of the tile was closed or could not be loaded.</summary>
		public event EventHandler ContentAreaEmpty;

		/// <summary>The user closed the tile.</summary>
		public event EventHandler ContentAreaClosed;

		/// <summary>The user asked for the process flow in this tile.</summary>
		public event EventHandler ContentAreaRequestsFlow;

		/// <summary>The title's drop-down opens: fill it with AddDropDownItems.</summary>
		public event EventHandler ContentHeaderDropDownOpening;

		/// <summary>The user toggled the selected-workspace button of this tile.</summary>
		public event EventHandler SelectedWorkspaceToggled;

		/// <summary>Builds an empty tile.</summary>
		public ContentPanel()
		{
			ToolStrip header = new ToolStrip();
			header.GripStyle = ToolStripGripStyle.Hidden;
			header.Dock = DockStyle.Top;
			m_HeaderButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
			m_HeaderButton.DropDownOpening += delegate { Raise(ContentHeaderDropDownOpening); };
			ToolStripButton flow = new ToolStripButton("Process Flow");
			flow.Alignment = ToolStripItemAlignment.Right;
			flow.Click += delegate { Raise(ContentAreaRequestsFlow); };
			m_WorkspaceButton.Alignment = ToolStripItemAlignment.Right;
			m_WorkspaceButton.Visible = false;
			m_WorkspaceButton.Click += delegate
			{
				SelectedWorkspace = !m_SelectedWorkspace;
				Raise(SelectedWorkspaceToggled);
			};
			m_CloseButton.Alignment = ToolStripItemAlignment.Right;
			m_CloseButton.ToolTipText = "Close";
			m_CloseButton.Click += delegate { Raise(ContentAreaClosed); };
			header.Items.AddRange(new ToolStripItem[] { m_HeaderButton, m_CloseButton, m_WorkspaceButton, flow });

			m_Tabs.Dock = DockStyle.Fill;
			m_Tabs.SelectedIndexChanged += OnSelectedTabChanged;
			Controls.Add(m_Tabs);
			Controls.Add(header);
		}

		#region Properties

		/// <summary>The title of the tile.</summary>
		public string HeaderText
		{
			get { return m_HeaderButton.Text; }
			set { m_HeaderButton.Text = value; }
		}

		/// <summary>The element whose views the tile shows (null for the process flow or an empty view).</summary>
		public Element BaseElement
		{
			get { return m_BaseElement; }
		}

		/// <summary>The panels shown in the tile, in tab order (a copy).</summary>
		public List<ContentViewPanel> VisiblePanels
		{
			get { return new List<ContentViewPanel>(m_Panels); }
		}

		/// <summary>The panel of the selected tab; setting it selects the tab of that panel.</summary>
		public ContentViewPanel ActiveViewPanel
		{
			get
			{
				TabPageContentGroup group = m_Tabs.SelectedTab == null ? null : (TabPageContentGroup)m_Tabs.SelectedTab.Tag;
				return group == null ? null : group.ActivePanel;
			}
			set
			{
				foreach (TabPage page in m_Tabs.TabPages)
				{
					TabPageContentGroup group = (TabPageContentGroup)page.Tag;
					if (group.Items.Contains(value))
					{
						group.ActivePanel = value;
						SelectTab(page);
						return;
					}
				}
			}
		}

		/// <summary>True when the tile shows the empty view.</summary>
		public bool ContainsEmptyView
		{
			get { return m_Panels.Exists(delegate(ContentViewPanel p) { return p is EmptyContentViewPanel; }); }
		}

		/// <summary>True when the tile shows the process flow.</summary>
		public bool ContainsProcessFlow
		{
			get { return m_Panels.Exists(delegate(ContentViewPanel p) { return p.View is GARRETRA.EG.Controls.ProcessFlowView; }); }
		}

		/// <summary>The view of the active panel while the focus is inside the tile, else null.</summary>
		public Control ControlWithFocus
		{
			get
			{
				ContentViewPanel active = ActiveViewPanel;
				return ContainsFocus && active != null ? active.View : null;
			}
		}

		/// <summary>While true, showing a tab does not load its view; set back to false, the selected tab loads.</summary>
		public bool SuspendElementLoading
		{
			get { return m_SuspendElementLoading; }
			set
			{
				bool resume = m_SuspendElementLoading && !value;
				m_SuspendElementLoading = value;
				if (resume)
					ShowSelected();
			}
		}

		/// <summary>True when this tile is the one new items open in.</summary>
		public bool SelectedWorkspace
		{
			get { return m_SelectedWorkspace; }
			set
			{
				m_SelectedWorkspace = value;
				m_WorkspaceButton.Checked = value;
			}
		}

		/// <summary>Shows the selected-workspace button (when the content area has several tiles).</summary>
		public bool ShowSelectedWorkspaceButton
		{
			get { return m_WorkspaceButton.Visible; }
			set { m_WorkspaceButton.Visible = value; }
		}

		/// <summary>Shows the close button of the tile.</summary>
		public bool ShowCloseButton
		{
			get { return m_CloseButton.Visible; }
			set { m_CloseButton.Visible = value; }
		}

		/// <summary>The splitter between this tile and the one before it, when the content area is tiled.</summary>
		public Splitter SplitterBefore
		{
			get
			{
				if (m_SplitterBefore == null)
					m_SplitterBefore = new Splitter();
				return m_SplitterBefore;
			}
		}

		#endregion

		#region Showing panels

		/// <summary>Shows one panel as the only tab of the tile.</summary>
		public void DisplayViewPanel(ContentViewPanel viewPanel, Element baseElement)
		{
			DisplayViewPanels(new List<ContentViewPanel> { viewPanel }, baseElement, 0);
		}

		/// <summary>
		/// Shows the panels as the tabs of the tile, in place of those it showed, and selects the one
		/// at selectIndex. The title becomes the base element's label (else the first panel's).
		/// </summary>
		public void DisplayViewPanels(List<ContentViewPanel> viewPanels, Element baseElement, int selectIndex)
		{
			RemoveAll();
			foreach (ContentViewPanel panel in viewPanels)
			{
				if (panel != null && !panel.IsDisposed && !m_Panels.Contains(panel))
				{
					panel.BaseElement = baseElement;
					panel.Closed += OnViewPanelClosed;
					panel.UpdateGroupToolStrip += OnUpdateGroupToolStrip;
					panel.ElementLabelChanged += OnElementLabelChanged;
					m_Panels.Add(panel);
				}
			}
			m_BaseElement = baseElement;
			if (baseElement != null)
				HeaderText = baseElement.Label;
			else if (m_Panels.Count > 0)
				HeaderText = m_Panels[0].Label;

			ContentViewPanel active = null;
			if (viewPanels.Count > 0)
				active = viewPanels[Math.Min(Math.Max(selectIndex, 0), viewPanels.Count - 1)];
			RebuildTabs(active);
		}

		/// <summary>Shows what another tile shows (same panels, base element, title and active panel).</summary>
		public void CopyFrom(ContentPanel other)
		{
			List<ContentViewPanel> panels = other.VisiblePanels;
			string header = other.HeaderText;
			DisplayViewPanels(panels, other.m_BaseElement, Math.Max(0, panels.IndexOf(other.ActiveViewPanel)));
			HeaderText = header;
		}

		/// <summary>Selects the next (or previous) tab.</summary>
		public void CycleTab(bool forward)
		{
			int count = m_Tabs.TabCount;
			if (count > 1)
				SelectTab(m_Tabs.TabPages[(m_Tabs.SelectedIndex + (forward ? 1 : count - 1)) % count]);
		}

		/// <summary>True when the panel is one of the tile's tabs.</summary>
		public bool Contains(ContentViewPanel viewPanel)
		{
			return m_Panels.Contains(viewPanel);
		}

		/// <summary>Fills the title's drop-down.</summary>
		public void AddDropDownItems(ToolStripItem[] items)
		{
			m_HeaderButton.DropDownItems.Clear();
			m_HeaderButton.DropDownItems.AddRange(items);
		}

		#endregion

		#region Removing panels

		/// <summary>Removes every panel from the tile (the panels stay open).</summary>
		public void RemoveAllViewPanels()
		{
			RemoveAll();
			RebuildTabs(null);
		}

		/// <summary>
		/// Closes the element views of the tile's panels (they load again when shown); false as soon as a view
		/// refuses to close. With removePanels the panels are also taken off the tile.
		/// </summary>
		public bool UnassignAndCloseAllViews(bool removePanels)
		{
			foreach (ContentViewPanel panel in VisiblePanels)
			{
				if (!panel.UnassignAndCloseElementView())
					return false;
			}
			if (removePanels)
				RemoveAllViewPanels();
			return true;
		}

		/// <summary>Removes a panel whose view could not be made; an emptied tile reports ContentAreaEmpty.</summary>
		public void RemoveViewPanel(ContentViewPanel viewPanel)
		{
			if (Remove(new List<ContentViewPanel> { viewPanel }, false) && m_Panels.Count == 0)
				Raise(ContentAreaEmpty);
		}

		/// <summary>Removes the panels of a deleted element (the element itself or a shortcut to it).</summary>
		public void RemoveElement(Element element)
		{
			Remove(m_Panels.FindAll(delegate(ContentViewPanel p)
			{
				ShortCutToElement shortcut = p.Element as ShortCutToElement;
				return p.Element != null && (p.Element == element || (shortcut != null && shortcut.ReferenceElement == element));
			}), false);
		}

		/// <summary>Closes the output data panels (before their task runs again and replaces the data).</summary>
		public void RemoveOutputDataPanels()
		{
			Remove(m_Panels.FindAll(delegate(ContentViewPanel p) { return p.GroupRole == ContentGroupRole.OUTPUTDATA; }), true);
		}

		private bool Remove(List<ContentViewPanel> panels, bool close)
		{
			ContentViewPanel active = ActiveViewPanel;
			bool removed = false;
			foreach (ContentViewPanel panel in panels)
			{
				if (!m_Panels.Contains(panel))
					continue;
				Detach(panel);
				m_Panels.Remove(panel);
				removed = true;
				if (close && !panel.IsDisposed)
					panel.Close();
			}
			if (removed)
				RebuildTabs(m_Panels.Contains(active) ? active : null);
			return removed;
		}

		private void RemoveAll()
		{
			foreach (ContentViewPanel panel in m_Panels)
			{
				Detach(panel);
			}
			m_Panels.Clear();
			m_BaseElement = null;
		}

		private void Detach(ContentViewPanel panel)
		{
			panel.Closed -= OnViewPanelClosed;
			panel.UpdateGroupToolStrip -= OnUpdateGroupToolStrip;
			panel.ElementLabelChanged -= OnElementLabelChanged;
			if (panel.Parent != null && panel.Parent.Parent == m_Tabs)
				panel.Parent.Controls.Remove(panel);
		}

		#endregion

		#region Tabs

		private void RebuildTabs(ContentViewPanel active)
		{
			TabPage selected = null;
			m_Filling = true;
			try
			{
				foreach (TabPage page in m_Tabs.TabPages)
				{
					page.Controls.Clear();
				}
				while (m_Tabs.TabCount > 0)
				{
					TabPage page = m_Tabs.TabPages[0];
					m_Tabs.TabPages.RemoveAt(0);
					page.Dispose();
				}

				TabPageContentGroup group = null;
				foreach (ContentViewPanel panel in m_Panels)
				{
					if (group != null && group.Items[0].Label == panel.Label && group.Items[0].GroupRole == panel.GroupRole)
					{
						group.Items.Add(panel);
					}
					else
					{
						group = new TabPageContentGroup(panel, panel.Label);
						TabPage page = new TabPage();
						page.Tag = group;
						m_Tabs.TabPages.Add(page);
					}
					if (panel == active)
					{
						group.ActivePanel = panel;
						selected = m_Tabs.TabPages[m_Tabs.TabCount - 1];
					}
				}
				foreach (TabPage page in m_Tabs.TabPages)
				{
					page.Text = ((TabPageContentGroup)page.Tag).Label;
				}
				if (selected == null && m_Tabs.TabCount > 0)
					selected = m_Tabs.TabPages[0];
				if (selected != null)
					m_Tabs.SelectedTab = selected;
			}
			finally
			{
				m_Filling = false;
			}
			ShowSelected();
		}

		private void SelectTab(TabPage page)
		{
			if (m_Tabs.SelectedTab == page)
			{
				ShowSelected();
				return;
			}
			m_Filling = true;
			try
			{
				m_Tabs.SelectedTab = page;
			}
			finally
			{
				m_Filling = false;
			}
			ShowSelected();
		}

		private void ShowSelected()
		{
			TabPage page = m_Tabs.SelectedTab;
			if (page == null)
				return;
			ContentViewPanel panel = ((TabPageContentGroup)page.Tag).ActivePanel;
			if (panel.IsDisposed)
				return;
			if (panel.Parent != page)
			{
				page.Controls.Clear();
				page.Controls.Add(panel);
			}
			if (!m_SuspendElementLoading)
				panel.ValidateElementView();
		}

		private void OnSelectedTabChanged(object sender, EventArgs e)
		{
			if (m_Filling)
				return;
			try
			{
				ShowSelected();
			}
			catch (Exception ex)
			{
				_logger.Error("Could not show the selected tab.", ex);
				MessageBox.Show(this, ex.Message, SR.GetString("AppName"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private TabPage PageOf(ContentViewPanel panel)
		{
			foreach (TabPage page in m_Tabs.TabPages)
			{
				if (((TabPageContentGroup)page.Tag).Items.Contains(panel))
					return page;
			}
			return null;
		}

		#endregion

		#region Panel events

		private void OnViewPanelClosed(object sender, FormClosedEventArgs e)
		{
			if (Remove(new List<ContentViewPanel> { (ContentViewPanel)sender }, false) && m_Panels.Count == 0)
				Raise(ContentAreaEmpty);
		}

		private void OnElementLabelChanged(object sender, EventArgs e)
		{
			// A program's tab title changes as it is edited: retitle its tab in place, keeping the view and its focus.
			ContentViewPanel panel = (ContentViewPanel)sender;
			TabPage page = PageOf(panel);
			if (page == null)
				return;
			TabPageContentGroup old = (TabPageContentGroup)page.Tag;
			TabPageContentGroup group = new TabPageContentGroup(old.Items[0], panel.Label);
			group.Items.Clear();
			group.Items.AddRange(old.Items);
			group.ActivePanel = old.ActivePanel;
			page.Tag = group;
			page.Text = group.Label;
		}

		private void OnUpdateGroupToolStrip(object sender, ToolStripGroupEventArgs e)
		{
			// Panels sharing a tab get a drop-down to switch between them.
			ContentViewPanel panel = (ContentViewPanel)sender;
			TabPage page = PageOf(panel);
			if (page == null || panel.Parent != page)
				return;
			TabPageContentGroup group = (TabPageContentGroup)page.Tag;
			if (group.Items.Count < 2)
				return;
			ToolStripDropDownButton chooser = new ToolStripDropDownButton(group.ActivePanel.ElementLabel);
			foreach (ContentViewPanel item in group.Items)
			{
				ContentViewPanel target = item;
				ToolStripMenuItem menuItem = new ToolStripMenuItem(item.ElementLabel);
				menuItem.Checked = item == group.ActivePanel;
				menuItem.Click += delegate { ActiveViewPanel = target; };
				chooser.DropDownItems.Add(menuItem);
			}
			e.ToolStripHeaderItem = chooser;
		}

		#endregion

		private void Raise(EventHandler handler)
		{
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>Releases the tile; its panels are taken off first, so they stay open.</summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				RemoveAll();
				if (m_SplitterBefore != null)
					m_SplitterBefore.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
