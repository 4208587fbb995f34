/*
 * Every test instance writes its input files to its own temp folder, deleted in Dispose. The data
 * tests open a CSV through DataView and read the file back afterwards with DataSourceManager. The
 * result tests only check the text-box fallback when the view reports it uses no browser.
 */
using System;
using DataTable = System.Data.DataTable;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElementViews;
using GARRETRA.Report.Viewer;
using GARRETRA.Shared;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.Views
{
	/// <summary>
	/// The data view (paged reading, protection, edits written back) and the views of results:
	/// HTML without a browser, reports in their two layouts.
	/// </summary>
	public class DataAndResultViewTests : IDisposable
	{
		private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "views-" + Guid.NewGuid().ToString("N"));

		public DataAndResultViewTests()
		{
			Directory.CreateDirectory(m_Folder);
		}

		public void Dispose()
		{
			Directory.Delete(m_Folder, true);
		}

		private string WriteFile(string name, string content)
		{
			string path = Path.Combine(m_Folder, name);
			File.WriteAllText(path, content);
			return path;
		}

		/// <summary>
		/// Rows are numbered from 1, so rows = 3 gives the lines "City1,1" to "City3,3". Every call
		/// overwrites the same cities.csv.
		/// </summary>
		private Data CsvData(int rows)
		{
			StringBuilder csv = new StringBuilder("City,Count\n");
			for (int i = 1; i <= rows; i++)
			{
				csv.AppendFormat("City{0},{0}\n", i);
			}
			return new Data(new DNADecoder(WriteFile("cities.csv", csv.ToString())));
		}

		[Fact]
		public void DataIsReadByPagesAndEditsAreWrittenWhenProtectedAgain()
		{
			Data data = CsvData(150);
			using (DataView view = new DataView(data))
			{
				Assert.True(data.IsOpen);
				// Opening loads only the first 100 of the 150 rows and keeps the grid read-only.
				Assert.Equal(100, view.Table.Rows.Count);
				Assert.False(view.Editable);
				Assert.True(view.Grid.ReadOnly);

				// ReadOnly toggles protection. The first call unprotects and loads every row, and
				// the second protects again and writes the edits back.
				view.ReadOnly();
				Assert.True(view.Editable);
				Assert.Equal(150, view.Table.Rows.Count);

				view.AppendRow();
				// The appended row has index 150 after the 150 loaded rows. Its value holds a
				// comma and quotes, which tests the quoting on write.
				view.Table.Rows[150]["City"] = "Oslo, \"NO\"";
				view.Table.Rows[150]["Count"] = "151";
				view.ReadOnly();
				Assert.False(view.Editable);
			}
			// Disposing the view closes the data.
			Assert.False(data.IsOpen);
			// Passing -1 reads every row of the rewritten file.
			DataTable written = new DataSourceManager(data.Decoder).GetData(-1);
			Assert.Equal(151, written.Rows.Count);
			Assert.Equal("Oslo, \"NO\"", written.Rows[150]["City"]);
		}

		[Fact]
		public void MissingDataReportsTheMissingMember()
		{
			Data data = new Data(new DNADecoder(Path.Combine(m_Folder, "absent.csv")));
			// The error may arrive wrapped, so the whole InnerException chain is searched for
			// MemberNotFoundException.
			Exception error = Assert.ThrowsAny<Exception>(() => new DataView(data, 300));
			bool memberNotFound = false;
			for (Exception e = error; e != null; e = e.InnerException)
			{
				memberNotFound |= e is MemberNotFoundException;
			}
			Assert.True(memberNotFound);
		}

		[Fact]
		public void HtmlIsShownAsItsTextWhereThereIsNoBrowser()
		{
			string html = "<html><head><style>p {}</style></head><body><h1>Title</h1>\n<table><tr><th>A</th><th>B</th></tr>"
				+ "<tr><td>1 &amp; 2</td><td>3</td></tr></table><script>run()</script></body></html>";
			// Expected text: head, style and script are dropped, entities are decoded, cells are
			// joined by tabs, and rows and blocks are separated by CRLF. Text without tags passes
			// through unchanged.
			Assert.Equal("Title\r\nA\tB\r\n1 & 2\t3", BrowserView.HtmlToText(html));
			Assert.Equal("plain\ntext", BrowserView.HtmlToText("plain\ntext"));

			ODSResult result = new ODSResult("Results", WriteFile("result.htm", html), ODSResult.ODSResultTypes.HTML, null);
			using (BrowserView view = new BrowserView(result))
			{
				// The text box exists only when no browser control is used, so the check is
				// skipped otherwise.
				if (!view.UsesBrowser)
				{
					Assert.Equal("Title\r\nA\tB\r\n1 & 2\t3", view.Controls.OfType<TextBox>().Single().Text);
				}
			}
			using (BrowserView preview = new BrowserView(CsvData(3)))
			{
				if (!preview.UsesBrowser)
				{
					Assert.StartsWith("City\tCount\r\nCity1\t1\r\n", preview.Controls.OfType<TextBox>().Single().Text);
				}
			}
		}

		[Fact]
		public void AReportShowsItsResultsInTheLayoutAsked()
		{
			ProjectCollection project = new ProjectCollection();
			CodeTask task = new CodeTask("Program", string.Empty);
			project.AddElement(task);
			ODSResult table = new ODSResult("Table", WriteFile("t.htm", "<p>Mean &lt; 5</p>"), ODSResult.ODSResultTypes.HTML, task);
			ODSResult listing = new ODSResult("Listing", WriteFile("l.lst", "Obs Name\n1 Ann"), ODSResult.ODSResultTypes.LST, task);
			project.AddElement(table);
			project.AddElement(listing);
			ReportBuilderElement report = new ReportBuilderElement("Report", string.Empty, false);
			report.AddItem(table);
			report.AddItem(listing);
			project.AddElement(report);

			using (GarretraReportView view = new GarretraReportView(report))
			{
				RichTextBox box = (RichTextBox)view.Controls[0];
				// Normal layout shows each result under its label, underlined with one '=' per
				// character, and HTML is reduced to text.
				Assert.Equal("Table\n=====\nMean < 5\n\nListing\n=======\nObs Name\n1 Ann\n\n", box.Text);
				Assert.True(view.CanDoAdvancedReporting());
				Assert.Equal(LayoutMode.Normal, view.LayoutMode);

				int changes = 0;
				// Asking twice for the same layout raises PageViewChanged only once.
				view.PageViewChanged += delegate { changes++; };
				view.ChangeReportView(LayoutMode.Page);
				view.ChangeReportView(LayoutMode.Page);
				Assert.Equal(1, changes);
				// Page layout splits the report at its page breaks into two pages. Once the breaks
				// are removed and the view is updated, it shows one page.
				Assert.StartsWith("Report - Page 1 of 2\n", box.Text);
				report.RemoveAllPageBreaks();
				report.OnUpdateView(EventArgs.Empty);
				Assert.StartsWith("Report - Page 1 of 1\n", box.Text);
				view.ChangeReportView(LayoutMode.Normal);
				Assert.StartsWith("Table\n", box.Text);
			}
			// A snapshot report does not allow advanced reporting.
			Assert.False(new GarretraReportView(new ReportBuilderElement("Snap", string.Empty, true)).CanDoAdvancedReporting());
			// Paginate breaks long text by line count: 120 lines give three pages, titled with the
			// name passed.
			Assert.Contains("Page 3 of 3", GarretraReportView.Paginate(string.Join("\n", Enumerable.Repeat("line", 120)), "R"));
		}
	}
}
