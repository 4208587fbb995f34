/*
 * Tests build content tiles from bare view panels and check them only through the tile's public
 * surface. DisplayViewPanels takes an index that chooses the active panel, tab texts are read back
 * from the tile's TabControl, and handlers count events such as ElementActivated and
 * ContentAreaEmpty. Each test creates its tile in a using block, so the tile is disposed at the
 * end. The copy test then checks that disposing one tile leaves panels it shares with another
 * alive.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.JalraLin
{
	/// <summary>
	/// The content tile as MainForm uses it to show a task's views: tabs and groups, the active panel,
	/// lazy loading, removal and the events that make MainForm refill an emptied tile.
	/// </summary>
	public class ContentPanelTests
	{
		/// <summary>
		/// Wraps an empty Panel with the given title and passes null for the other two constructor
		/// arguments, so only the label and GroupRole decide how the tile groups the panel.
		/// </summary>
		private static ContentViewPanel Panel(string label, ContentGroupRole role)
		{
			ContentViewPanel panel = new ContentViewPanel(new Panel(), null, label, null);
			panel.GroupRole = role;
			return panel;
		}

		/// <summary>
		/// Reads page texts only from TabControls that sit directly in the tile's Controls; deeper
		/// ones are not searched, and a tile without any gives an empty list.
		/// </summary>
		private static List<string> TabTexts(ContentPanel tile)
		{
			List<string> texts = new List<string>();
			foreach (Control c in tile.Controls)
			{
				TabControl tabs = c as TabControl;
				if (tabs != null)
					foreach (TabPage page in tabs.TabPages)
						texts.Add(page.Text);
			}
			return texts;
		}

		[Fact]
		public void PanelsWithTheSameTitleAndRoleShareATab()
		{
			using (ContentPanel tile = new ContentPanel())
			{
				ContentViewPanel code = Panel("Program", ContentGroupRole.INPUTDATA);
				ContentViewPanel log = Panel("Log", ContentGroupRole.LOG);
				ContentViewPanel out1 = Panel("Output Data", ContentGroupRole.OUTPUTDATA);
				ContentViewPanel out2 = Panel("Output Data", ContentGroupRole.OUTPUTDATA);
				// Index 3 makes out2 active. out1 and out2 share title and role, so they fold into
				// one tab whose text carries the count: three tabs for four panels.
				tile.DisplayViewPanels(new List<ContentViewPanel> { code, log, out1, out2 }, null, 3);

				Assert.Equal(new[] { "Program", "Log", "Output Data (2)" }, TabTexts(tile));
				Assert.Same(out2, tile.ActiveViewPanel);
				// The header is "Program" although out2, titled "Output Data", is the active
				// panel.
				Assert.Equal("Program", tile.HeaderText);
				// VisiblePanels counts panels, not tabs: 4 against 3 tabs.
				Assert.Equal(4, tile.VisiblePanels.Count);

				tile.ActiveViewPanel = log;
				Assert.Same(log, tile.ActiveViewPanel);
				// CycleTab(false) steps backwards and wraps: from Log to Program, then round to
				// the shared Output Data tab, where out2 is the panel shown.
				tile.CycleTab(false);
				Assert.Same(code, tile.ActiveViewPanel);
				tile.CycleTab(false);
				Assert.Same(out2, tile.ActiveViewPanel);
			}
		}

		[Fact]
		public void ViewsLoadOnlyWhenShownAndLoadingIsNotSuspended()
		{
			using (ContentPanel tile = new ContentPanel())
			{
				ContentViewPanel a = Panel("A", ContentGroupRole.UNKNOWN);
				ContentViewPanel b = Panel("B", ContentGroupRole.UNKNOWN);
				List<ContentViewPanel> activated = new List<ContentViewPanel>();
				a.ElementActivated += delegate { activated.Add(a); };
				b.ElementActivated += delegate { activated.Add(b); };

				// While loading is suspended, DisplayViewPanels raises no ElementActivated, not
				// even for b, the active panel at index 1.
				tile.SuspendElementLoading = true;
				tile.DisplayViewPanels(new List<ContentViewPanel> { a, b }, null, 1);
				Assert.Empty(activated);

				// Lifting the suspension loads only the active panel b. Panel a loads only when
				// CycleTab(true) wraps forward from b, the last tab, to a.
				tile.SuspendElementLoading = false;
				Assert.Equal(new[] { b }, activated);
				tile.CycleTab(true);
				Assert.Equal(new[] { b, a }, activated);
			}
		}

		[Fact]
		public void RemovingOrClosingTheLastPanelEmptiesTheTileButRemoveAllDoesNotReport()
		{
			using (ContentPanel tile = new ContentPanel())
			{
				int empty = 0;
				tile.ContentAreaEmpty += delegate { empty++; };
				ContentViewPanel a = Panel("A", ContentGroupRole.UNKNOWN);
				ContentViewPanel b = Panel("B", ContentGroupRole.UNKNOWN);
				tile.DisplayViewPanels(new List<ContentViewPanel> { a, b }, null, 0);

				// RemoveViewPanel takes a out without disposing it. With b still shown, the tile
				// is not empty, so no event is raised.
				tile.RemoveViewPanel(a);
				Assert.False(tile.Contains(a));
				Assert.False(a.IsDisposed);
				Assert.Equal(0, empty);

				// Closing the last panel from the panel's side still reaches the tile, which
				// reports the empty tile once.
				b.Close();
				Assert.Empty(tile.VisiblePanels);
				Assert.Equal(1, empty);

				ContentViewPanel c = Panel("C", ContentGroupRole.UNKNOWN);
				tile.DisplayViewPanel(c, null);
				// RemoveAllViewPanels clears the panels and the active panel but raises no
				// ContentAreaEmpty and disposes nothing, so the count stays 1.
				tile.RemoveAllViewPanels();
				Assert.Equal(1, empty);
				Assert.Null(tile.ActiveViewPanel);
				Assert.False(c.IsDisposed);
			}
		}

		[Fact]
		public void BeforeARerunOnlyOutputDataPanelsAreClosed()
		{
			using (ContentPanel tile = new ContentPanel())
			{
				ContentViewPanel log = Panel("Log", ContentGroupRole.LOG);
				ContentViewPanel data = Panel("Output Data", ContentGroupRole.OUTPUTDATA);
				tile.DisplayViewPanels(new List<ContentViewPanel> { log, data }, null, 1);

				// Only the OUTPUTDATA panel is removed, and unlike RemoveViewPanel it is also
				// disposed; the log stays and becomes active, although data was active at index 1.
				tile.RemoveOutputDataPanels();

				Assert.Equal(new[] { log }, tile.VisiblePanels);
				Assert.True(data.IsDisposed);
				Assert.Same(log, tile.ActiveViewPanel);
			}
		}

		[Fact]
		public void ACopiedTileShowsTheSamePanelsAndDisposingItLeavesThemOpen()
		{
			ContentViewPanel flow = Panel("Process Flow", ContentGroupRole.UNKNOWN);
			ContentViewPanel empty = new EmptyContentViewPanel();
			using (ContentPanel first = new ContentPanel())
			{
				first.DisplayViewPanels(new List<ContentViewPanel> { flow, empty }, null, 1);
				first.HeaderText = "Flow 1";
				// ContainsEmptyView is true because an EmptyContentViewPanel is among the panels
				// shown.
				Assert.True(first.ContainsEmptyView);

				ContentPanel second = new ContentPanel();
				// CopyFrom carries over the panels, the header text and the active panel, which is
				// the empty view at index 1.
				second.CopyFrom(first);
				Assert.Equal("Flow 1", second.HeaderText);
				Assert.Same(empty, second.ActiveViewPanel);
				Assert.True(second.Contains(flow));
				// Disposing the copy must leave the shared panels undisposed and still shown in
				// first.
				second.Dispose();

				Assert.False(flow.IsDisposed);
				Assert.False(empty.IsDisposed);
				Assert.True(first.Contains(flow));
			}
		}
	}
}
