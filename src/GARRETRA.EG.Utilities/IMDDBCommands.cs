using System;

namespace GARRETRA.EG.Utilities
{
	/// <summary>
	/// OLAP menu commands of the view that has the focus (a cube view).
	/// </summary>
	public interface IMDDBCommands
	{
		/// <summary>The kind of the current view (Table, Bar Chart, ...).</summary>
		string ViewType { get; }

		/// <summary>Whether the views are synchronized.</summary>
		bool IsSynchronized { get; }

		/// <summary>Whether the views are tiled rather than tabbed.</summary>
		bool IsTiled { get; }

		/// <summary>Whether Back has a state to go to.</summary>
		bool CanGoBack { get; }

		/// <summary>Whether Forward has a state to go to.</summary>
		bool CanGoForward { get; }

		/// <summary>Whether the current view is sorted.</summary>
		bool IsSorted { get; }

		/// <summary>Whether the current view is pivoted.</summary>
		bool IsPivoted { get; }

		/// <summary>Whether the pane of that title (View Options, Data Dimensions, ...) is shown.</summary>
		bool IsPaneShown(string pane);

		/// <summary>OLAP command: drill down.</summary>
		void DrillDown();

		/// <summary>OLAP command: drill up.</summary>
		void DrillUp();

		/// <summary>OLAP command: expand.</summary>
		void Expand();

		/// <summary>OLAP command: collapse.</summary>
		void Collapse();

		/// <summary>OLAP command: book mark.</summary>
		void BookMark();

		/// <summary>OLAP command: pivot.</summary>
		void Pivot();

		/// <summary>OLAP command: layout.</summary>
		void Layout();

		/// <summary>OLAP command: filter.</summary>
		void Filter();

		/// <summary>OLAP command: view with MDX editor.</summary>
		void ViewWithMDXEditor();

		/// <summary>OLAP command: create measure.</summary>
		void CreateMeasure();

		/// <summary>OLAP command: view cube view manager.</summary>
		void ViewCubeViewManager();

		/// <summary>OLAP command: view graph.</summary>
		void ViewGraph();

		/// <summary>OLAP command: view table.</summary>
		void ViewTable();

		/// <summary>OLAP command: view bar chart.</summary>
		void ViewBarChart();

		/// <summary>OLAP command: view horizontal bar chart.</summary>
		void ViewHorizontalBarChart();

		/// <summary>OLAP command: view line chart.</summary>
		void ViewLineChart();

		/// <summary>OLAP command: view pie chart.</summary>
		void ViewPieChart();

		/// <summary>OLAP command: view area chart.</summary>
		void ViewAreaChart();

		/// <summary>OLAP command: view tile chart.</summary>
		void ViewTileChart();

		/// <summary>OLAP command: view scatter plot chart.</summary>
		void ViewScatterPlotChart();

		/// <summary>OLAP command: view intelligent chart.</summary>
		void ViewIntelligentChart();

		/// <summary>OLAP command: view explorer.</summary>
		void ViewExplorer();

		/// <summary>OLAP command: view ESRI map.</summary>
		void ViewESRIMap();

		/// <summary>OLAP command: go back.</summary>
		void GoBack();

		/// <summary>OLAP command: go forward.</summary>
		void GoForward();

		/// <summary>OLAP command: view with view editor.</summary>
		void ViewWithViewEditor();

		/// <summary>OLAP command: sort.</summary>
		void Sort();

		/// <summary>OLAP command: view options.</summary>
		void ViewOptions();

		/// <summary>OLAP command: view data dimensions.</summary>
		void ViewDataDimensions();

		/// <summary>OLAP command: view customized items and sets.</summary>
		void ViewCustomizedItemsAndSets();

		/// <summary>OLAP command: view filters.</summary>
		void ViewFilters();

		/// <summary>OLAP command: view conditional highlights.</summary>
		void ViewConditionalHighlights();

		/// <summary>OLAP command: view bookmarks.</summary>
		void ViewBookmarks();

		/// <summary>OLAP command: desynchronize synchronize views (a menu click).</summary>
		void DesynchronizeSynchronizeViews(object sender, EventArgs e);

		/// <summary>OLAP command: view tile tab views (a menu click).</summary>
		void ViewTileTabViews(object sender, EventArgs e);

		/// <summary>OLAP command: create report as snapshot (a menu click).</summary>
		void CreateReportAsSnapshot(object sender, EventArgs e);

		/// <summary>OLAP command: save as report (a menu click).</summary>
		void SaveAsReport(object sender, EventArgs e);
	}
}
