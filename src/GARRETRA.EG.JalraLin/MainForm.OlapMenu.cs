/*
 * Builds the OLAP task menu of the main form. Each command becomes a ToolStripMenuItem field: its
 * text comes from _MenuText with a "Tasks.Olap..." key, its optional icon comes from
 * Images.GetIconAsBitmap at SMALLIMAGESIZE, it gets a Name, and its Click is wired to an OnCube...
 * handler. All items are created first and only nested at the end, where a final block fills the
 * submenus and then hangs everything under tsiTasksOlap in display order. The parent entries New
 * View, Edit View, Report and Synchronize Views react through DropDownOpening handlers, not Click.
 * tsiTasksOlap is not assigned here, so it has to exist before this method runs, or the last
 * AddRange fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.SDS.Model;
using GARRETRA.EG.Options;
using GARRETRA.EG.Utilities;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.SDS.Views;
using GARRETRA.Shared.AddIns;
using GARRETRA.SharedImages;
using GARRETRA.EG.Controls;


namespace GARRETRA.EG.JalraLin
{
	#region class MainForm
	/// <summary>
	/// MainForm is the main form of the application, with the main menuStrip and toolBar and an MDI client for displaying child windows.
	/// </summary>
	public sealed partial class MainForm : Form
	{
		#region _CreateTasksOlapMenuItems
		/// <summary>
		/// Creates the OLAP menu items.
		/// </summary>
		// NOTE that the names for the menu items are set here for use in MainFormMenuItems.xml.
		private void _CreateTasksOlapMenuItems() 
		{

			// Blank, text-only child that gets no Click handler. It is placed under Synchronize
			// Views at the end, so that item owns a non-empty drop-down, the drop-down can open
			// and its DropDownOpening handler has a chance to run.
			tsiTasksOlapHolder = new ToolStripMenuItem("");
			tsiTasksOlapHolder.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsiTasksOlapHolder.Name = "CubeHolder";


			#region CurrentView

			#region CurrentView

			// Parent entry for the current view. It gets no Click or DropDownOpening handler. At
			// the end it receives only an empty placeholder child, because a WinForms menu item
			// shows a submenu arrow only when it has drop-down items.
			tsiTasksOlapCurrentView = new ToolStripMenuItem(_MenuText("Tasks.Olap.CurrentView"));
			tsiTasksOlapCurrentView.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsiTasksOlapCurrentView.Name = "CubeCurrentView";

			#endregion
			#endregion

			#region NewView

			// Parent of the view-type submenu. It gets no Click handler, so choosing it opens the
			// drop-down rather than running a command. Its ten children are attached at the end,
			// in an order that differs from the order they are created below.
			tsiTasksOlapNewView = new ToolStripMenuItem(_MenuText("Tasks.Olap.NewView"));
			tsiTasksOlapNewView.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapNewView.Image = Images.GetIconAsBitmap(Images.IMAGEID.LISTOFREPORTS, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapNewView.Name = "CubeNewView";

			#region NewViewTable

			// Each view-type entry follows the same pattern: localized text, ImageAndText style, a
			// square small icon, a Name, and one Click handler for that kind of view. Table view
			// is handled by OnCubeTable.
			tsiTasksOlapTable = new ToolStripMenuItem(_MenuText("Tasks.Olap.NewView.Table"));
			tsiTasksOlapTable.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapTable.Image = Images.GetIconAsBitmap(Images.IMAGEID.OPENEDREPORT, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapTable.Name = "CubeTable";
			tsiTasksOlapTable.Click += new EventHandler(OnCubeTable);

			#endregion

			#region NewViewBarChart

			// Bar, line, pie and area charts each get their own handler instead of a shared one,
			// so no handler needs to inspect the sender to know which chart was requested.
			tsiTasksOlapBarChart = new ToolStripMenuItem(_MenuText("Tasks.Olap.NewView.BarChart"));
			tsiTasksOlapBarChart.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapBarChart.Image = Images.GetIconAsBitmap(Images.IMAGEID.BARCHART, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapBarChart.Name = "CubeBarChart";
			tsiTasksOlapBarChart.Click += new EventHandler(OnCubeBarChart);

			#endregion

			#region NewViewLineChart

			tsiTasksOlapLineChart = new ToolStripMenuItem(_MenuText("Tasks.Olap.NewView.LineChart"));
			tsiTasksOlapLineChart.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapLineChart.Image = Images.GetIconAsBitmap(Images.IMAGEID.LINECHART, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapLineChart.Name = "CubeLineChart";
			tsiTasksOlapLineChart.Click += new EventHandler(OnCubeLineChart);

			#endregion

			#region NewViewPieChart

			tsiTasksOlapPieChart = new ToolStripMenuItem(_MenuText("Tasks.Olap.NewView.PieChart"));
			tsiTasksOlapPieChart.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapPieChart.Image = Images.GetIconAsBitmap(Images.IMAGEID.PIECHART, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapPieChart.Name = "CubePieChart";
			tsiTasksOlapPieChart.Click += new EventHandler(OnCubePieChart);

			#endregion

			#region NewViewAreaChart

			tsiTasksOlapAreaChart = new ToolStripMenuItem(_MenuText("Tasks.Olap.NewView.AreaChart"));
			tsiTasksOlapAreaChart.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapAreaChart.Image = Images.GetIconAsBitmap(Images.IMAGEID.AREACHART, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapAreaChart.Name = "CubeAreaChart";
			tsiTasksOlapAreaChart.Click += new EventHandler(OnCubeAreaChart);

			#endregion

			#region NewViewTileChart

			// The tile chart is created before the scatter plot but shown after it, because the
			// submenu order is set only by the AddRange call at the end.
			tsiTasksOlapTileChart = new ToolStripMenuItem(_MenuText("Tasks.Olap.NewView.TileChart"));
			tsiTasksOlapTileChart.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapTileChart.Image = Images.GetIconAsBitmap(Images.IMAGEID.OPENREPORTSANDVIEWEXPLORER, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapTileChart.Name = "CubeTileChart";
			tsiTasksOlapTileChart.Click += new EventHandler(OnCubeTileChart);

			#endregion

			#region NewViewScatterPlotChart

			tsiTasksOlapScatterPlotChart = new ToolStripMenuItem(_MenuText("Tasks.Olap.NewView.ScatterPlotChart"));
			tsiTasksOlapScatterPlotChart.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapScatterPlotChart.Image = Images.GetIconAsBitmap(Images.IMAGEID.SCATTERPLOTCHART, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapScatterPlotChart.Name = "CubeScatterPlotChart";
			tsiTasksOlapScatterPlotChart.Click += new EventHandler(OnCubeScatterPlotChart);

			#endregion

			#region NewViewIntelligentChart

			tsiTasksOlapIntelligentChart = new ToolStripMenuItem(_MenuText("Tasks.Olap.NewView.IntelligentChart"));
			tsiTasksOlapIntelligentChart.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapIntelligentChart.Image = Images.GetIconAsBitmap(Images.IMAGEID.INTELLIGENTCHART, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapIntelligentChart.Name = "CubeIntelligentChart";
			tsiTasksOlapIntelligentChart.Click += new EventHandler(OnCubeIntelligentChart);

			#endregion

			#region NewViewExplorer

			// Explorer and ESRI map are the last two view kinds in both creation and display
			// order.
			tsiTasksOlapExplorer = new ToolStripMenuItem(_MenuText("Tasks.Olap.NewView.Explorer"));
			tsiTasksOlapExplorer.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapExplorer.Image = Images.GetIconAsBitmap(Images.IMAGEID.VIEWEXPLORER, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapExplorer.Name = "CubeExplorer";
			tsiTasksOlapExplorer.Click += new EventHandler(OnCubeExplorer);

			#endregion

			#region NewViewESRIMap

			tsiTasksOlapESRIMap = new ToolStripMenuItem(_MenuText("Tasks.Olap.NewView.ESRIMap"));
			tsiTasksOlapESRIMap.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapESRIMap.Image = Images.GetIconAsBitmap(Images.IMAGEID.GEOGRAPHICREPORT, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapESRIMap.Name = "CubeESRIMap";
			tsiTasksOlapESRIMap.Click += new EventHandler(OnCubeESRIMap);

			#endregion
			#endregion

			#region synchronize/desynchronize

			#region desynchronize

			// Of the synchronize pair, only this item is wired to
			// OnCubeDesynchronizeSynchronizeViews, and only this one is visible when the menu is
			// built.
			tsiTasksOlapDesynchronizeViews = new ToolStripMenuItem(_MenuText("Tasks.Olap.DesynchronizeViews"));
			tsiTasksOlapDesynchronizeViews.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsiTasksOlapDesynchronizeViews.Name = "CubeDesynchronizeViews";
			tsiTasksOlapDesynchronizeViews.Click += new EventHandler(OnCubeDesynchronizeSynchronizeViews);

			#endregion

			#region synchronize

			// The Synchronize item gets no Click handler. It responds through its drop-down, which
			// the holder item keeps non-empty, and through _OnOlapSynchronizeViewsOpening.
			tsiTasksOlapSynchronizeViews = new ToolStripMenuItem(_MenuText("Tasks.Olap.SynchronizeViews"));
			tsiTasksOlapSynchronizeViews.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsiTasksOlapSynchronizeViews.Name = "CubeSynchronizeViews";
			// Hidden at creation. Because it already holds its slot in the top-level list, making
			// it visible later places it directly after Desynchronize Views.
			tsiTasksOlapSynchronizeViews.Visible = false;

			#endregion
			#endregion synchronize/desynchronize

			#region tile/tabviews

			#region tile

			// Tile Views and Tab Views share OnCubeTileTabViews. Any difference in what they do
			// has to come from inside that handler. Of the two, only Tile Views is visible when
			// the menu is built.
			tsiTasksOlapTileViews = new ToolStripMenuItem(_MenuText("Tasks.Olap.TileViews"));
			tsiTasksOlapTileViews.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapTileViews.Image = Images.GetIconAsBitmap(Images.IMAGEID.WINDOWTILE, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapTileViews.Name = "CubeTileViews";
			tsiTasksOlapTileViews.Click += new EventHandler(OnCubeTileTabViews);

			#endregion

			#region tabviews

			tsiTasksOlapTabViews = new ToolStripMenuItem(_MenuText("Tasks.Olap.TabViews"));
			tsiTasksOlapTabViews.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapTabViews.Image = Images.GetIconAsBitmap(Images.IMAGEID.ALLREPORT, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapTabViews.Name = "CubeTabViews";
			// Starts hidden like the Synchronize item. Its shared handler is attached anyway, so
			// the item already works if it is made visible later.
			tsiTasksOlapTabViews.Visible = false;
			tsiTasksOlapTabViews.Click += new EventHandler(OnCubeTileTabViews);

			#endregion

			#endregion

			#region Back

			// Back and Forward are plain commands with their own handlers, OnCubeBack and
			// OnCubeForward. Their left and right arrow icons come from the same small-image
			// lookup as every other item.
			tsiTasksOlapBack = new ToolStripMenuItem(_MenuText("Tasks.Olap.Back"));
			tsiTasksOlapBack.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapBack.Image = Images.GetIconAsBitmap(Images.IMAGEID.NAVIGATELEFT, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapBack.Name = "CubeBack";
			tsiTasksOlapBack.Click += new EventHandler(OnCubeBack);

			#endregion

			#region Forward

			tsiTasksOlapForward = new ToolStripMenuItem(_MenuText("Tasks.Olap.Forward"));
			tsiTasksOlapForward.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapForward.Image = Images.GetIconAsBitmap(Images.IMAGEID.NAVIGATERIGHT, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapForward.Name = "CubeForward";
			tsiTasksOlapForward.Click += new EventHandler(OnCubeForward);

			#endregion

			#region EditView

			#region EditView

			// Text-only parent with no Click handler. Its two editor children are attached at the
			// end, and _OnOlapEditViewOpening runs each time this submenu is about to open.
			tsiTasksOlapEditView = new ToolStripMenuItem(_MenuText("Tasks.Olap.EditView"));
			tsiTasksOlapEditView.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsiTasksOlapEditView.Name = "CubeEditView";

			#region ViewEditor

			// First Edit View choice, handled by OnCubeViewWithViewEditor. It sits above the MDX
			// editor item in the submenu.
			tsiTasksOlapEditViewViewEditor = new ToolStripMenuItem(_MenuText("Tasks.Olap.EditView.EditViewWithViewEditor"));
			tsiTasksOlapEditViewViewEditor.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapEditViewViewEditor.Image = Images.GetIconAsBitmap(Images.IMAGEID.VIEWEDITOR, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapEditViewViewEditor.Name = "CubeEditViewViewEditor";
			tsiTasksOlapEditViewViewEditor.Click += new EventHandler(OnCubeViewWithViewEditor);

			#endregion

			#region MDXEditor

			// Second Edit View choice, handled by OnCubeViewWithMDXEditor. It uses the generic
			// TEXT icon.
			tsiTasksOlapEditViewMDXEditor = new ToolStripMenuItem(_MenuText("Tasks.Olap.EditView.EditViewWithMDXEditor"));
			tsiTasksOlapEditViewMDXEditor.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapEditViewMDXEditor.Image = Images.GetIconAsBitmap(Images.IMAGEID.TEXT, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapEditViewMDXEditor.Name = "CubeEditViewMDXEditor";
			tsiTasksOlapEditViewMDXEditor.Click += new EventHandler(OnCubeViewWithMDXEditor);

			#endregion
			#endregion
			#endregion

			#region Sort

			// Sort and Pivot are direct commands on the OLAP menu, not submenu entries, so each
			// needs its own Click handler.
			tsiTasksOlapSort = new ToolStripMenuItem(_MenuText("Tasks.Olap.Sort"));
			tsiTasksOlapSort.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapSort.Image = Images.GetIconAsBitmap(Images.IMAGEID.PROJECTREORDER, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapSort.Name = "CubeSort";
			tsiTasksOlapSort.Click += new EventHandler(OnCubeSort);

			#endregion

			#region Pivot

			tsiTasksOlapPivot = new ToolStripMenuItem(_MenuText("Tasks.Olap.Pivot"));
			tsiTasksOlapPivot.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapPivot.Image = Images.GetIconAsBitmap(Images.IMAGEID.PIVOT, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapPivot.Name = "CubePivot";
			tsiTasksOlapPivot.Click += new EventHandler(OnCubePivot);

			#endregion

			#region Report

			#region Report

			// Report parent: it has an icon but no Click handler. Create Report Snapshot and Save
			// As Report are attached to it at the end, and _OnOlapReportOpening is raised as the
			// submenu opens.
			tsiTasksOlapReport = new ToolStripMenuItem(_MenuText("Tasks.Olap.Report"));
			tsiTasksOlapReport.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapReport.Image = Images.GetIconAsBitmap(Images.IMAGEID.REPORT, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapReport.Name = "CubeReport";

			#region CreateReportSnapshot

			// Snapshot creation is routed to OnCubeCreateReportSnapshot and uses the
			// REPORTSNAPSHOT icon.
			tsiTasksOlapCreateReportSnapshot = new ToolStripMenuItem(_MenuText("Tasks.Olap.Report.CreateReportSnapshot"));
			tsiTasksOlapCreateReportSnapshot.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapCreateReportSnapshot.Image = Images.GetIconAsBitmap(Images.IMAGEID.REPORTSNAPSHOT, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapCreateReportSnapshot.Name = "CubeCreateReportSnapshot";
			tsiTasksOlapCreateReportSnapshot.Click += new EventHandler(OnCubeCreateReportSnapshot);

			#endregion

			#region SaveAsReport

			// Save As Report is the only Report child that gets no icon; its display style is set
			// to Text to match.
			tsiTasksOlapSaveAsReport = new ToolStripMenuItem(_MenuText("Tasks.Olap.Report.SaveAsReport"));
			tsiTasksOlapSaveAsReport.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsiTasksOlapSaveAsReport.Name = "CubeSaveAsReport";
			tsiTasksOlapSaveAsReport.Click += new EventHandler(OnCubeSaveAsReport);

			#endregion
			#endregion
			#endregion

			#region CreateSlice

			// Create Slice and View Options are the last two entries before the single separator
			// in the final layout.
			tsiTasksOlapCreateSlice = new ToolStripMenuItem(_MenuText("Tasks.Olap.CreateSlice"));
			tsiTasksOlapCreateSlice.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapCreateSlice.Image = Images.GetIconAsBitmap(Images.IMAGEID.VIEWINSIGHTREPORT, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapCreateSlice.Name = "CubeCreateSlice";
			tsiTasksOlapCreateSlice.Click += new EventHandler(OnCubeCreateSlice);

			#endregion

			#region ViewOptions

			tsiTasksOlapViewOptions = new ToolStripMenuItem(_MenuText("Tasks.Olap.ViewOptions"));
			tsiTasksOlapViewOptions.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapViewOptions.Image = Images.GetIconAsBitmap(Images.IMAGEID.INFORMATION, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapViewOptions.Name = "CubeViewOptions";
			tsiTasksOlapViewOptions.Click += new EventHandler(OnCubeViewOptions);

			#endregion

			#region DataDimensions

			// Data Dimensions is the first of the five entries after the separator. The others are
			// Customized Items and Sets, Filters, Conditional Highlights and Bookmarks, each a
			// direct command with its own handler.
			tsiTasksOlapDataDimensions = new ToolStripMenuItem(_MenuText("Tasks.Olap.DataDimensions"));
			tsiTasksOlapDataDimensions.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapDataDimensions.Image = Images.GetIconAsBitmap(Images.IMAGEID.BUSINESSOBJECTS, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapDataDimensions.Name = "CubeDataDimensions";
			tsiTasksOlapDataDimensions.Click += new EventHandler(OnCubeDataDimensions);

			#endregion

			#region CustomizedItemsAndSets

			tsiTasksOlapCustomizedItemsAndSets = new ToolStripMenuItem(_MenuText("Tasks.Olap.CustomizedItemsAndSets"));
			tsiTasksOlapCustomizedItemsAndSets.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapCustomizedItemsAndSets.Image = Images.GetIconAsBitmap(Images.IMAGEID.PROGRAMFILES, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapCustomizedItemsAndSets.Name = "CubeCustomizedItemsAndSets";
			tsiTasksOlapCustomizedItemsAndSets.Click += new EventHandler(OnCubeCustomizedItemsAndSets);

			#endregion

			#region Filters

			tsiTasksOlapFilters = new ToolStripMenuItem(_MenuText("Tasks.Olap.Filters"));
			tsiTasksOlapFilters.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapFilters.Image = Images.GetIconAsBitmap(Images.IMAGEID.FILTER, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapFilters.Name = "CubeFilters";
			tsiTasksOlapFilters.Click += new EventHandler(OnCubeFilters);

			#endregion

			#region ConditionalHighlights

			// The Name below is kept exactly as written, since items are identified by their Name
			// strings.
			tsiTasksOlapConditionalHighlights = new ToolStripMenuItem(_MenuText("Tasks.Olap.ConditionalHighlights"));
			tsiTasksOlapConditionalHighlights.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapConditionalHighlights.Image = Images.GetIconAsBitmap(Images.IMAGEID.CONDITIONALHIGHLIGHTS, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapConditionalHighlights.Name = "CubeConitionalHighlights";
			tsiTasksOlapConditionalHighlights.Click += new EventHandler(OnCubeConditionalHighlights);

			#endregion

			#region Bookmarks

			tsiTasksOlapBookmarks = new ToolStripMenuItem(_MenuText("Tasks.Olap.Bookmarks"));
			tsiTasksOlapBookmarks.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksOlapBookmarks.Image = Images.GetIconAsBitmap(Images.IMAGEID.BOOKMARK, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksOlapBookmarks.Name = "CubeBookmarks";
			tsiTasksOlapBookmarks.Click += new EventHandler(OnCubeBookmarks);

			#endregion

			#region Create menu structure
			// An item has one owner: the current view gets a placeholder of its own (the holder goes to Synchronize Views).
			tsiTasksOlapCurrentView.DropDownItems.AddRange(new ToolStripItem[] {new ToolStripMenuItem(string.Empty)});
			// The holder is this item's only child, so the drop-down opened here starts with that
			// single blank entry.
			tsiTasksOlapSynchronizeViews.DropDownItems.AddRange(new ToolStripItem[] {tsiTasksOlapHolder});
			// _OnOlapSynchronizeViewsOpening is raised each time this drop-down is about to be
			// shown, after the holder has been added.
			tsiTasksOlapSynchronizeViews.DropDownOpening +=new EventHandler(_OnOlapSynchronizeViewsOpening);
			// The editor pair is attached in this order, View Editor above MDX Editor, before the
			// opening handler is hooked up.
			tsiTasksOlapEditView.DropDownItems.AddRange(new ToolStripItem[] {tsiTasksOlapEditViewViewEditor, tsiTasksOlapEditViewMDXEditor});
			tsiTasksOlapEditView.DropDownOpening +=new EventHandler(_OnOlapEditViewOpening);

			// Display order here is Table, Bar, Line, Pie, Area, Scatter Plot, Tile, Intelligent,
			// Explorer, ESRI Map. Scatter Plot comes before Tile Chart even though it is created
			// after it.
			tsiTasksOlapNewView.DropDownItems.AddRange(new ToolStripItem[] {tsiTasksOlapTable, tsiTasksOlapBarChart,
															       tsiTasksOlapLineChart, tsiTasksOlapPieChart,
															       tsiTasksOlapAreaChart, tsiTasksOlapScatterPlotChart,
															       tsiTasksOlapTileChart,tsiTasksOlapIntelligentChart,
															       tsiTasksOlapExplorer, tsiTasksOlapESRIMap});
			// _OnOlapNewViewOpening is raised whenever this submenu is about to open, with all ten
			// children already in place.
			tsiTasksOlapNewView.DropDownOpening +=new EventHandler(_OnOlapNewViewOpening);

			// The snapshot entry is listed before Save As Report, and the opening handler is
			// attached after both.
			tsiTasksOlapReport.DropDownItems.AddRange(new ToolStripItem[] {tsiTasksOlapCreateReportSnapshot, tsiTasksOlapSaveAsReport});
			tsiTasksOlapReport.DropDownOpening +=new EventHandler(_OnOlapReportOpening);

			// Top-level layout of the OLAP menu. Entries already nested above (chart types,
			// editors, report entries, holder) are not listed again. The hidden Synchronize Views
			// and Tab Views items still take their slots beside their partners. One separator
			// splits view handling from the data-related commands.
			tsiTasksOlap.DropDownItems.AddRange(new ToolStripItem[] {tsiTasksOlapCurrentView, tsiTasksOlapNewView, tsiTasksOlapDesynchronizeViews,
																	tsiTasksOlapSynchronizeViews, tsiTasksOlapTileViews, tsiTasksOlapTabViews,
																	tsiTasksOlapBack, tsiTasksOlapForward, tsiTasksOlapEditView, tsiTasksOlapSort,
																	tsiTasksOlapPivot, tsiTasksOlapReport, tsiTasksOlapCreateSlice, tsiTasksOlapViewOptions, _Separator, 
																	tsiTasksOlapDataDimensions, tsiTasksOlapCustomizedItemsAndSets, tsiTasksOlapFilters, 
																	tsiTasksOlapConditionalHighlights, tsiTasksOlapBookmarks});
			#endregion Create menu structure
		}
		#endregion
	}
	#endregion class MainForm
}
