/*
 * Tests lay out a shown 1000×700 form with left, center and right split containers, two tool
 * strips and two splitters. They hand these to a DockingManager, which places six views, so each
 * test starts from the manager's default layout. Placement is checked by walking parent chains,
 * loading messages by finding the Label beside a view, and layout by pushing Settings in and
 * reading them back. Dispose disposes the form and every control on it after each test.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.JalraLin
{
	/// <summary>
	/// The docked views of the main window: where they go, the loading messages of the tools tabs,
	/// hiding and reopening, the maximized workspace and the layout kept in the settings.
	/// </summary>
	public class DockingManagerTests : IDisposable
	{
		private readonly Form m_Form = new Form();
		private readonly SplitContainer m_Left = new SplitContainer();
		private readonly SplitContainer m_Center = new SplitContainer();
		private readonly SplitContainer m_Right = new SplitContainer();
		private readonly ToolStrip m_StripLeft = new ToolStrip();
		private readonly ToolStrip m_StripRight = new ToolStrip();
		private readonly Splitter m_SplitterLeft = new Splitter();
		private readonly Splitter m_SplitterRight = new Splitter();
		private readonly Control[] m_Views = { new TreeView(), new ListView(), new TreeView(), new TreeView(), new ListView(), new ListView() };
		private readonly DockingManager m_Manager;

		public DockingManagerTests()
		{
			m_Form.ClientSize = new System.Drawing.Size(1000, 700);
			// The center comes first in the collection, so WinForms docking lays it out last, and
			// its Fill takes whatever space the side areas and strips leave.
			m_Form.Controls.AddRange(new Control[] { m_Center, m_SplitterRight, m_Right, m_SplitterLeft, m_Left, m_StripLeft, m_StripRight });
			m_Manager = new DockingManager(m_Left, m_Center, m_Right, m_StripLeft, m_StripRight, m_SplitterLeft, m_SplitterRight);
			m_Manager.InitializeViews(m_Views[0], m_Views[1], m_Views[2], m_Views[3], m_Views[4], m_Views[5]);
			// The form is shown because on a hidden form every child reads Visible as false, which
			// would defeat the visibility asserts.
			m_Form.Show();
		}

		public void Dispose()
		{
			m_Form.Dispose();
		}

		/// <summary>
		/// True when area is the view itself or any of its ancestors, so a view wrapped in extra
		/// panels by the manager still counts as inside.
		/// </summary>
		private static bool IsInside(Control view, Control area)
		{
			for (Control c = view; c != null; c = c.Parent)
			{
				if (c == area)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the first Label among the view's siblings, the message label of the panel
		/// holding the view, or null when there is none.
		/// </summary>
		private static Label MessageLabel(Control view)
		{
			foreach (Control c in view.Parent.Controls)
			{
				if (c is Label)
					return (Label)c;
			}
			return null;
		}

		[Fact]
		public void ViewsAreDockedInTheirPlacesAndToolsTabsShowLoadingMessages()
		{
			Assert.True(IsInside(m_Views[0], m_Left.Panel1));
			Assert.True(IsInside(m_Views[4], m_Center.Panel2));
			Assert.True(IsInside(m_Views[3], m_Right.Panel1));
			Assert.Equal(DockStyle.Fill, m_Center.Dock);
			Assert.Equal(DockStyle.Left, m_Left.Dock);

			// Tool tab 2 holds views[3]. Setting its status and activating the tab shows the label
			// with that text, an empty status hides it, and index 4 lies past the tool tabs and
			// throws.
			m_Manager.SetLoadingStatus(2, "Loading...");
			m_Manager.ActivateToolsTab(2);
			Assert.True(MessageLabel(m_Views[3]).Visible);
			Assert.Equal("Loading...", MessageLabel(m_Views[3]).Text);
			m_Manager.SetLoadingStatus(2, string.Empty);
			Assert.False(MessageLabel(m_Views[3]).Visible);
			Assert.Throws<ArgumentOutOfRangeException>(() => m_Manager.SetLoadingStatus(4, "x"));
		}

		[Fact]
		public void MaximizingHidesTheOpenViewsAndRestoringBringsBackOnlyThose()
		{
			Settings hidden = new Settings();
			// A false third flag hides the right area; its tool strip then shows, holding a single
			// item in place of it.
			hidden.DockedViewsShown = new[] { true, true, false };
			m_Manager.SetPersistenceSettings(hidden);
			Assert.False(m_Right.Visible);
			Assert.True(m_StripRight.Visible);
			Assert.Single(m_StripRight.Items);

			// Maximizing hides the left area and collapses the center's lower panel. Restoring
			// brings back only what was open before, so the hidden right area stays hidden.
			m_Manager.WorkspaceMaximized = true;
			Assert.False(m_Left.Visible);
			Assert.True(m_Center.Panel2Collapsed);
			m_Manager.WorkspaceMaximized = false;
			Assert.True(m_Left.Visible);
			Assert.False(m_Center.Panel2Collapsed);
			Assert.False(m_Right.Visible);

			// Opening Tools shows the right area and hides its strip along with it.
			m_Manager.OpenDockingPanel(DockingRole.Tools);
			Assert.True(m_Right.Visible);
			Assert.False(m_StripRight.Visible);

			// Opening any docking panel while maximized ends the maximized state, so the right
			// area opened before shows again.
			m_Manager.WorkspaceMaximized = true;
			m_Manager.OpenDockingPanel(DockingRole.Project);
			Assert.False(m_Manager.WorkspaceMaximized);
			Assert.True(m_Right.Visible);
		}

		[Fact]
		public void LayoutIsKeptInTheSettingsAndResetRestoresTheDefaults()
		{
			// A width and maximized state set directly are read back by GetPersistenceSettings,
			// with all three views marked shown.
			m_Left.Width = 333;
			m_Manager.WorkspaceMaximized = true;
			Settings settings = new Settings();
			m_Manager.GetPersistenceSettings(settings);
			Assert.Equal(333, settings.LeftDockWidth);
			Assert.True(settings.WorkspaceMaximized);
			Assert.Equal(new[] { true, true, true }, settings.DockedViewsShown);

			// ResetView returns to the defaults, so the width moves away from 333 and the
			// workspace is restored; feeding the saved settings back restores both.
			m_Manager.ResetView();
			Assert.False(m_Manager.WorkspaceMaximized);
			Assert.NotEqual(333, m_Left.Width);

			m_Manager.SetPersistenceSettings(settings);
			Assert.Equal(333, m_Left.Width);
			Assert.True(m_Manager.WorkspaceMaximized);
		}
	}
}
