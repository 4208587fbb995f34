using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.Options;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.SDS;
using GARRETRA.EG.Utilities;
using GARRETRA.OCT.OLAPFrameControl;
using GARRETRA.Shared;
using GARRETRA.Shared.Exceptions;

namespace GARRETRA.EG.ProjectElementViews
{
	/// <summary>
	/// Shows an OLAP cube element: where the cube lives, the cube in the OLAP viewer (computed from the data set the
	/// cube is defined over), the query (view) saved with it and its metadata filter; the OLAP menu's commands act on
	/// the viewer; Create Slice asks the main window for a slice of the cube.
	/// </summary>
	public class MDDBView : ElementView, IMDDBCommands
	{
		private readonly Cube m_Cube;
		private readonly Label m_Source;
		private readonly TextBox m_Query;
		private readonly OlapViewer m_Viewer = new OlapViewer();
		private CreateSliceHandler m_CreateSlice;

		/// <summary>
		/// Creates the view of a cube.
		/// </summary>
		/// <param name="element">the cube</param>
		/// <param name="options">the program's options</param>
		/// <exception cref="ViewException">The element is not a cube, or the cube's location is unknown.</exception>
		public MDDBView(Element element, EGOptions options)
			: base(element)
		{
			m_Cube = element as Cube;
			if (m_Cube == null)
			{
				throw new ViewException(string.Format("'{0}' is not an OLAP cube.", element.Label));
			}
			if (m_Cube.Decoder == null)
			{
				throw new ViewException(string.Format("The location of the cube '{0}' is not known.", element.Label));
			}
			m_Source = new Label();
			m_Source.Dock = DockStyle.Top;
			m_Source.Height = 24;
			m_Source.TextAlign = ContentAlignment.MiddleLeft;
			m_Query = new TextBox();
			m_Query.Multiline = true;
			m_Query.ReadOnly = true;
			m_Query.WordWrap = false;
			m_Query.ScrollBars = ScrollBars.Both;
			m_Query.BackColor = SystemColors.Window;
			m_Query.Font = new Font(FontFamily.GenericMonospace, 9f);
			m_Query.Dock = DockStyle.Bottom;
			m_Query.Height = 90;
			m_Query.ContextMenuStrip = CreateContextMenu();
			m_Viewer.Dock = DockStyle.Fill;
			Button slice = new Button();
			slice.Text = "Create Slice...";
			slice.Dock = DockStyle.Bottom;
			slice.Click += delegate { RequestSlice(); };
			Controls.Add(m_Viewer);
			Controls.Add(m_Query);
			Controls.Add(m_Source);
			Controls.Add(slice);
			LoadView();
		}

		/// <summary>
		/// Sets who makes a slice of the cube when the user asks for one.
		/// </summary>
		public void RegisterCreateSliceRequestHandler(CreateSliceHandler handler)
		{
			m_CreateSlice = handler;
		}

		/// <summary>
		/// Asks the registered handler for a slice of the cube; false when none is registered.
		/// </summary>
		internal bool RequestSlice()
		{
			if (m_CreateSlice == null)
			{
				return false;
			}
			m_CreateSlice();
			return true;
		}

		/// <summary>
		/// The cube's current view, query and filter as the view shows them.
		/// </summary>
		protected override string ContentText
		{
			get { return m_Source.Text + Environment.NewLine + Environment.NewLine + m_Viewer.ViewText + Environment.NewLine + m_Query.Text; }
		}

		/// <summary>
		/// Shows the cube's location, data (or why it cannot be read), query and filter again.
		/// </summary>
		protected override void UpdateView()
		{
			DNADecoder decoder = m_Cube.Decoder;
			string server = decoder.GetProperty(DNADecoder.eProperties.server);
			m_Source.Text = server.Length > 0 ? string.Format("Cube: {0}    Server: {1}", decoder.DisplayName, server) : "Cube: " + decoder.DisplayName;
			StringBuilder text = new StringBuilder();
			text.AppendLine("Query:");
			text.AppendLine(m_Cube.QueryViewManagerXML.Length > 0 ? Indent(m_Cube.QueryViewManagerXML) : "(no query has been saved with this cube yet)");
			if (m_Cube.MetadataFilterXML.Length > 0)
			{
				text.AppendLine().AppendLine("Metadata filter:").AppendLine(Indent(m_Cube.MetadataFilterXML));
			}
			m_Query.Text = text.ToString().Replace("\r\n", "\n").Replace("\n", "\r\n");
			try
			{
				GARRETRA.EG.SDS.Model.OlapCube cube = (GARRETRA.EG.SDS.Model.OlapCube)decoder.CreateObject();
				m_Viewer.SetCube(cube.Name, new DataSourceManager(cube.DataSet).GetData(-1));
			}
			catch (Exception ex) when (ex is ObjectNotFoundException || ex is InvalidCastException || ex is SDSException || ex is DataModelException || ex is IOException)
			{
				m_Source.Text += "    The cube's data cannot be read: " + ex.Message;
				m_Viewer.SetCube(decoder.Name, new DataTable());
			}
		}

		/// <summary>
		/// Adds the current view to the project as a listing, and a report (or report snapshot) made of it.
		/// </summary>
		private void AddReport(bool isSnapshot)
		{
			ProjectCollection project = m_Cube.Project;
			string path = Path.Combine(SharedEnvironment.ApplicationTempFolder, "Cube_" + Guid.NewGuid().ToString("N") + ".lst");
			System.IO.File.WriteAllText(path, m_Viewer.ViewText);
			ODSResult view = new ODSResult(m_Cube.Label + " " + m_Viewer.ViewType, path, ODSResult.ODSResultTypes.LST, m_Cube);
			project.AddElement(view);
			ReportBuilderElement report = new ReportBuilderElement(project.GetUniqueName(isSnapshot ? "Report Snapshot" : "Report"), m_Cube.Container, isSnapshot);
			report.AddItem(view);
			project.AddElement(report);
		}

		#region IMDDBCommands (each acts on the viewer)

		string IMDDBCommands.ViewType => m_Viewer.ViewType;
		bool IMDDBCommands.IsSynchronized => m_Viewer.Synchronized;
		bool IMDDBCommands.IsTiled => m_Viewer.Tiled;
		bool IMDDBCommands.CanGoBack => m_Viewer.CanGoBack;
		bool IMDDBCommands.CanGoForward => m_Viewer.CanGoForward;
		bool IMDDBCommands.IsSorted => m_Viewer.Sorted;
		bool IMDDBCommands.IsPivoted => m_Viewer.Pivoted;
		bool IMDDBCommands.IsPaneShown(string pane) => m_Viewer.IsPaneShown(pane);
		void IMDDBCommands.DrillDown() => m_Viewer.Drill(1);
		void IMDDBCommands.DrillUp() => m_Viewer.Drill(-1);
		void IMDDBCommands.Expand() => m_Viewer.Drill(1);
		void IMDDBCommands.Collapse() => m_Viewer.Drill(-1);
		void IMDDBCommands.BookMark() => m_Viewer.AddBookmark();
		void IMDDBCommands.Pivot() => m_Viewer.Pivot();
		void IMDDBCommands.Sort() => m_Viewer.Sort();
		void IMDDBCommands.GoBack() => m_Viewer.GoBack();
		void IMDDBCommands.GoForward() => m_Viewer.GoForward();
		void IMDDBCommands.ViewTable() => m_Viewer.ShowView("Table");
		void IMDDBCommands.ViewGraph() => m_Viewer.ShowView("Bar Chart");
		void IMDDBCommands.ViewBarChart() => m_Viewer.ShowView("Bar Chart");
		void IMDDBCommands.ViewHorizontalBarChart() => m_Viewer.ShowView("Horizontal Bar Chart");
		void IMDDBCommands.ViewLineChart() => m_Viewer.ShowView("Line Chart");
		void IMDDBCommands.ViewPieChart() => m_Viewer.ShowView("Pie Chart");
		void IMDDBCommands.ViewAreaChart() => m_Viewer.ShowView("Area Chart");
		void IMDDBCommands.ViewTileChart() => m_Viewer.ShowView("Tile Chart");
		void IMDDBCommands.ViewScatterPlotChart() => m_Viewer.ShowView("Scatter Plot Chart");
		void IMDDBCommands.ViewIntelligentChart() => m_Viewer.ShowView("Intelligent Chart");
		void IMDDBCommands.ViewExplorer() => m_Viewer.ShowView("Explorer");
		void IMDDBCommands.ViewESRIMap() => m_Viewer.ShowView("ESRI Map");
		void IMDDBCommands.Layout() => m_Viewer.TogglePane("View Editor");
		void IMDDBCommands.ViewCubeViewManager() => m_Viewer.TogglePane("View Editor");
		void IMDDBCommands.ViewWithViewEditor() => m_Viewer.TogglePane("View Editor");
		void IMDDBCommands.ViewWithMDXEditor() => m_Viewer.TogglePane("MDX Editor");
		void IMDDBCommands.ViewOptions() => m_Viewer.TogglePane("View Options");
		void IMDDBCommands.ViewDataDimensions() => m_Viewer.TogglePane("Data Dimensions");
		void IMDDBCommands.CreateMeasure() => m_Viewer.TogglePane("Customized Items and Sets");
		void IMDDBCommands.ViewCustomizedItemsAndSets() => m_Viewer.TogglePane("Customized Items and Sets");
		void IMDDBCommands.Filter() => m_Viewer.TogglePane("Filters");
		void IMDDBCommands.ViewFilters() => m_Viewer.TogglePane("Filters");
		void IMDDBCommands.ViewConditionalHighlights() => m_Viewer.TogglePane("Conditional Highlights");
		void IMDDBCommands.ViewBookmarks() => m_Viewer.TogglePane("Bookmarks");
		void IMDDBCommands.DesynchronizeSynchronizeViews(object sender, EventArgs e) => m_Viewer.ToggleSynchronized();
		void IMDDBCommands.ViewTileTabViews(object sender, EventArgs e) => m_Viewer.ToggleTiled();
		void IMDDBCommands.CreateReportAsSnapshot(object sender, EventArgs e) => AddReport(true);
		void IMDDBCommands.SaveAsReport(object sender, EventArgs e) => AddReport(false);

		#endregion

		/// <summary>
		/// The XML indented one element a line (the text as it is when it is not XML).
		/// </summary>
		internal static string Indent(string xml)
		{
			try
			{
				XmlDocument document = new XmlDocument();
				document.LoadXml(xml);
				StringBuilder text = new StringBuilder();
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.OmitXmlDeclaration = true;
				using (XmlWriter writer = XmlWriter.Create(new StringWriter(text), settings))
				{
					document.Save(writer);
				}
				return text.ToString();
			}
			catch (XmlException)
			{
				return xml;
			}
		}
	}
}
