/*
 * Drives the window's Tools and Help commands, the tool bars of element views, the docked views,
 * the status bar and other window jobs end to end through the shared MainWindow fixture. The tests
 * act by clicking named menu items, by calling private handlers and reading private fields through
 * Call and Field, and by answering each modal dialog through the AnswerDialog callback. Helpers
 * build the elements a test needs, namely notes, programs, results, reports and data, and they run
 * programs by pumping the message loop until the job's output appears. Two pieces of state span a
 * test: m_Messages collects dialog texts, and m_ServerFile names a data file written into a server
 * library, which Dispose deletes along with clearing AnswerDialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GARRETRA.EG.Controls;
using GARRETRA.EG.Controls.EGProjectTreeView;
using GARRETRA.EG.Controls.StyleEditor;
using GARRETRA.EG.DataAccess.Credentials;
using GARRETRA.EG.DataAccess.Credentials.Forms;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.Options;
using GARRETRA.EG.Options.Forms;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.EG.ProjectElementViews;
using GARRETRA.EG.SDS.Metadata;
using GARRETRA.EG.SDS.Views;
using GARRETRA.EG.Utilities;
using GARRETRA.Shared;
using GARRETRA.Shared.AddIns;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.Shared.Parameters;
using Xunit;
using Broker = GARRETRA.EG.SDS.Model.Broker;
using Library = GARRETRA.EG.SDS.Model.Library;
using MetadataHelper = GARRETRA.EG.SDS.Model.MetadataHelper;
using OMFolder = GARRETRA.EG.SDS.Model.OMFolder;
using SdsTree = GARRETRA.EG.SDS.Views.TreeView;
using Server = GARRETRA.EG.SDS.Model.Server;

namespace GARRETRA.EG.JalraLin.Tests.MainWindowJobs
{
	/// <summary>
	/// The jobs of the Tools and Help menus, the contextual tool bars, the docked views and the workspace,
	/// the status bar and the window's other work, each run through the main window.
	/// </summary>
	[Collection("Main window")]
	public class ToolsViewsJobTests : IDisposable
	{
		private readonly MainWindow m_Window;
		/// <summary>
		/// Texts of the dialogs answered by KeepMessages or by a test's own callback, in the order
		/// they were shown.
		/// </summary>
		private readonly List<string> m_Messages = new List<string>();
		/// <summary>
		/// Path of the data file a helper wrote into a server library. It stays null when no helper
		/// wrote one, and Dispose deletes the file only when it is set.
		/// </summary>
		private string m_ServerFile;

		/// <summary>
		/// xUnit creates a new instance for each test, so every test starts from a new project in
		/// the shared window.
		/// </summary>
		public ToolsViewsJobTests(MainWindow window)
		{
			m_Window = window;
			m_Window.NewProject();
		}

		/// <summary>
		/// Dispose runs after each test. It clears AnswerDialog so one test's answers never reach
		/// the next test's dialogs.
		/// </summary>
		public void Dispose()
		{
			m_Window.AnswerDialog = null;
			if (m_ServerFile != null)
				File.Delete(m_ServerFile);
		}

		/// <summary>Answers the dialogs with OK, keeping what each says.</summary>
		private void KeepMessages()
		{
			// MessageOf gives the text the dialog shows. Each answered dialog adds one entry,
			// which lets tests count dialogs with Single.
			m_Window.AnswerDialog = f => { m_Messages.Add(MainWindow.MessageOf(f)); return DialogResult.OK; };
		}

		/// <summary>Answers the dialogs with <paramref name="answer"/>, and with Cancel those it does not fit (a message box).</summary>
		private void AnswerWith(Func<Form, DialogResult> answer)
		{
			// The answer throws InvalidOperationException when the form lacks what it looks for,
			// for example when Single finds no matching control. Such dialogs are cancelled rather
			// than failing the test.
			m_Window.AnswerDialog = f => { try { return answer(f); } catch (InvalidOperationException) { return DialogResult.Cancel; } };
		}

		private Note NewNote()
		{
			m_Window.Click("tsiFileNewNote");
			// The newest note is the last one listed, so notes made earlier in the test are not
			// picked.
			return m_Window.Project.GetElementList().OfType<Note>().Last();
		}

		private CodeTask NewProgram()
		{
			m_Window.Click("tsiFileNewProgram");
			CodeTask program = m_Window.Project.GetElementList().OfType<CodeTask>().Last();
			// A one-step program that runs without error. Tests replace this code when they need
			// other output.
			program.SubmitString = "data a; x = 1; run;";
			return program;
		}

		/// <summary>A result of the producer, held in a file.</summary>
		private ODSResult AddResult(Element producer, ODSResult.ODSResultTypes type)
		{
			// A new GUID per call gives each result its own file in the temporary folder, so
			// results of one test never share a file.
			string file = Path.Combine(SharedEnvironment.ApplicationTempFolder, Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(file, "Obs x\n1 1");
			ODSResult result = new ODSResult("Results", file, type, producer);
			// Adding the result to the project makes it appear among the producer's elements.
			m_Window.Project.AddElement(result);
			return result;
		}

		/// <summary>Writes the data set MYDATA.JOBPRINT of the Local server, runs a new program printing it and gives its result.</summary>
		private ODSResult RunPrint(string rows)
		{
			// The file goes into the MYDATA library folder of the Local server's workspace, where
			// the program reads it as the data set mydata.jobprint. Setting m_ServerFile lets
			// Dispose delete it and lets tests append rows before running again.
			m_ServerFile = Path.Combine(((Server)new Broker().Root.Servers["Local"]).GARRETRAWorkspace().GetLibraryPath("MYDATA"), "jobprint.csv");
			// Callers end each row with a newline. Appending another row later keeps the file well
			// formed.
			File.WriteAllText(m_ServerFile, "Name,Age\n" + rows);
			CodeTask program = NewProgram();
			program.SubmitString = "proc print data=mydata.jobprint; run;";
			m_Window.Call("SelectElement", program);
			m_Window.ClickMenu("tsiProgramRun");
			// The program's result shows up as its child when the job ends. The extra Pump lets
			// the view updates queued after that finish before Single checks that there is exactly
			// one result.
			Assert.True(m_Window.PumpUntil(() => m_Window.Project.GetChildren(program).OfType<ODSResult>().Any()));
			m_Window.Pump();
			return m_Window.Project.GetChildren(program).OfType<ODSResult>().Single();
		}

		private string FlowID
		{
			// The window is asked on every read, so elements made with this ID go into the flow
			// that is currently the default.
			get { return ((Element)m_Window.Call("GetDefaultProcessFlow")).ID; }
		}

		private ReportBuilderElement NewReport(CodeTask producer)
		{
			// The report starts with one HTML result of the producer, so its views and tool bar
			// have an item to show.
			ReportBuilderElement report = new ReportBuilderElement("Sales", FlowID, false);
			report.AddItem(AddResult(producer, ODSResult.ODSResultTypes.HTML));
			m_Window.Project.AddElement(report);
			return report;
		}

		private Data OpenData()
		{
			string path = Path.Combine(SharedEnvironment.ApplicationTempFolder, "cities.csv");
			File.WriteAllText(path, "City,Count\nOslo,1\nRome,2\n");
			// The same fixed file name is rewritten on each call. The file is added as data
			// through the window's own private method, and Pump lets its view open.
			Data data = (Data)m_Window.Call("AddExistingData", new DNADecoder(path), true);
			m_Window.Pump();
			return data;
		}

		/// <summary>Opens a data set of the Local server's library from the server list, as a double-click does.</summary>
		private Data OpenServerData()
		{
			m_Window.ClickMenu("tsiViewServerList");
			SdsTree tree = m_Window.Field<ServerTreeView>("serverView").SDSTreeView;
			ViewItem server = tree.Nodes.Cast<ViewItem>().Single(n => n.Text == "Local");
			// Expanding the server lists its libraries, and the first Library node is used.
			server.Expand();
			ViewItem library = server.Nodes.Cast<ViewItem>().First(n => n.SDSObject is Library);
			m_ServerFile = Path.Combine(((Library)library.SDSObject).Path, "jobtest.csv");
			File.WriteAllText(m_ServerFile, "a,b\n1,2\n");
			// The file is written after the library was first listed. Collapsing and expanding the
			// node again lists its members anew so that the new member appears.
			library.Collapse();
			library.Expand();
			// The member name is compared without regard to case, since the listing may not keep
			// the file name's case.
			ViewItem member = library.Nodes.Cast<ViewItem>().Single(n => n.Text.Equals("jobtest", StringComparison.OrdinalIgnoreCase));
			// The window's open handler is called with the member's object, as a double-click in
			// the server list would do.
			m_Window.Call("OnSDSViewItemOpen", tree, new ViewEventArgs(member.SDSObject, null, null));
			m_Window.Pump();
			// Single holds because the test's new project has no other data.
			return m_Window.Project.GetElementList().OfType<Data>().Single();
		}

		private void Tree(TreeViewEventType type, Element element)
		{
			// Raises the event as the project tree would, then pumps so the window's response
			// completes before the test checks it.
			m_Window.Call("OnProjectTreeViewEvent", m_Window.Field<ProjectTreeView>("prjTreeView"), new EGTreeViewEventArgs(type, element));
			m_Window.Pump();
		}

		private void Flow(ProcessFlowEventType type, Element element)
		{
			// Raises the event as the flow view would, with no third argument, then pumps.
			m_Window.Call("OnProcessFlowViewEvent", FlowView, new ProcessFlowEventArgs(type, element, null));
			m_Window.Pump();
		}

		/// <summary>Runs the program while its server is busy (the job waits in its session), does the work, then lets it end.</summary>
		private void RunHeld(CodeTask program, Action whileRunning)
		{
			// Run acts on the selected element, so the program is selected first.
			m_Window.Call("SelectElement", program);
			// This reads the private m_Lock object of the server's workspace. While the test holds
			// it the job cannot go on in its session, so the job stays active for as long as
			// whileRunning takes.
			object session = typeof(GARRETRAInterop.Workspace).GetField("m_Lock", BindingFlags.Instance | BindingFlags.NonPublic)
				.GetValue(((Server)new Broker().Root.Servers[program.Server]).GARRETRAWorkspace());
			lock (session)
			{
				m_Window.ClickMenu("tsiProgramRun");
				// The count must reach exactly one, meaning this program's job is the only job
				// running.
				Assert.True(m_Window.PumpUntil(() => JobManager.ActiveJobCount == 1));
				whileRunning();
			}
			// Once the lock is released, the job ends and leaves its log. The wait requires both
			// to happen.
			Assert.True(m_Window.PumpUntil(() => JobManager.ActiveJobCount == 0 && m_Window.Project.GetLog(program) != null));
			m_Window.Pump();
		}

		private ProcessFlowView FlowView
		{
			get { return m_Window.Field<ProcessFlowView>("pcsFlowView"); }
		}

		private ContentViewPanel PanelOf(Element element)
		{
			// Returns null when the element has no open view. Tests rely on this to check that a
			// view closed.
			return (ContentViewPanel)m_Window.Call("FindElementViewEx", element);
		}

		/// <summary>Opens the element's view and gives its tool bar.</summary>
		private ToolStrip ToolbarOf(Element element)
		{
			m_Window.Call("OpenElementView", element);
			m_Window.Pump();
			ContentViewPanel panel = PanelOf(element);
			// The tool bar is the panel's private m_MainToolStrip field.
			return (ToolStrip)typeof(ContentViewPanel).GetField("m_MainToolStrip", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
		}

		/// <summary>Clicks the item of the tool bar (or of one of its drop-downs) that reads <paramref name="text"/>.</summary>
		private void ClickItem(ToolStrip bar, string text)
		{
			// Find gives null when no item matches, so a missing item fails the test with an
			// exception at PerformClick.
			Find(bar.Items, text).PerformClick();
			m_Window.Pump();
		}

		private static ToolStripItem Find(ToolStripItemCollection items, string text)
		{
			foreach (ToolStripItem item in items)
			{
				ToolStripDropDownItem parent = item as ToolStripDropDownItem;
				// Ampersands are removed before the comparison, and the tool tip also counts as a
				// match. Otherwise the search goes depth-first into drop-down children, and the
				// first match in item order wins.
				ToolStripItem found = (item.Text ?? string.Empty).Replace("&", string.Empty) == text || item.ToolTipText == text ? item
					: parent == null ? null : Find(parent.DropDownItems, text);
				if (found != null)
					return found;
			}
			return null;
		}

		#region Tools

		[Fact]
		public void AddInManagerSaysNoAddInIsInstalled()
		{
			KeepMessages();
			m_Window.Click("tsiToolsAddInManager");
			// Exactly one dialog is shown, and it carries this text.
			Assert.Equal("No add-ins are installed.", m_Messages.Single());
			// The Add-In menu holds a single item, so no entries for installed add-ins were added
			// to it.
			Assert.Single(m_Window.Field<ToolStripMenuItem>("tsiToolsAddIn").DropDownItems);
		}

		[Fact]
		public void CreateHtmlDocumentAddsADocumentOfTheChosenItems()
		{
			Note note = NewNote();
			note.Text = "one\ntwo";
			Note second = NewNote();
			m_Window.AnswerDialog = f =>
			{
				ElementListPicker picker = MainWindow.All<ElementListPicker>(f).Single();
				// Available indexes 0 and 1 are selected and added in turn. The assert below
				// expects the first note and then the second in the document.
				for (int i = 0; i < 2; i++)
				{
					picker.Available.SelectedIndex = i;
					picker.AddSelected();
				}
				return MainWindow.Press(f, "OK");
			};
			m_Window.Click("tsiToolsCreateHtmlDocument");
			DocBuilderElement document = m_Window.Project.GetElementList().OfType<DocBuilderElement>().Single();
			Assert.Equal(new[] { note.ID, second.ID }, document.ItemIDs);
			// The document's file on disk carries the first note's label as a heading.
			Assert.Contains(note.Label, File.ReadAllText(document.LocalFilePath));
			// Its view keeps the lines of each item, the next heading on a line of its own.
			Assert.Contains("\r\none\r\ntwo\r\n" + second.Label, MainWindow.All<TextBox>(PanelOf(document).View).Single().Text);
			// A document is not exportable: its tool bar offers no export step.
			Assert.False(Find(ToolbarOf(document).Items, "Export " + document.Label + " As a Step in Project").Enabled);
		}

		[Fact]
		public void StyleManagerSetsTheStyleNewReportsTake()
		{
			// A style written to the user's style folder is listed by the Style Manager. The
			// try/finally restores the saved default and deletes the file, because the changed
			// option is saved for later tests.
			string mine = Path.Combine(StyleLocations.MyStylesFolder, "JobTestStyle.css");
			Directory.CreateDirectory(StyleLocations.MyStylesFolder);
			File.WriteAllText(mine, "body { color: navy; }");
			EGOptions options = m_Window.Field<EGOptions>("options");
			string before = options.HtmlStyleName;
			try
			{
				AnswerWith(f =>
				{
					ListBox styles = MainWindow.All<ListBox>(f).Single();
					styles.SelectedItem = styles.Items.Cast<StyleInfo>().Single(i => i.Name == "JobTestStyle");
					// The list must hold StyleInfo items. The dialog closes through its Set as
					// Default button.
					return MainWindow.Press(f, "Set as Default");
				});
				m_Window.Click("tsiToolsStyleManager");
				Assert.Equal("JobTestStyle", options.HtmlStyleName);
				m_Window.Click("tsiFileNewReport");
				// A report made after the change takes the style's file path as its style
				// reference.
				Assert.Equal(mine, m_Window.Project.GetElementList().OfType<ReportBuilderElement>().Single().StyleReference);
			}
			finally
			{
				options.HtmlStyleName = before;
				options.Save();
				File.Delete(mine);
			}
		}

		[Fact]
		public void ExplorerSaysItIsNotInstalled()
		{
			KeepMessages();
			m_Window.Click("tsiToolsEGExplorer");
			Assert.Contains("not installed", m_Messages.Single());
		}

		[Fact]
		public void ReplaceServerMovesTheProjectsTasksToTheChosenServer()
		{
			CodeTask program = NewProgram();
			// "Old" is a server that is not in the list. Accepting the maintenance dialog with OK
			// moves the program, and the assert shows it lands on Local.
			program.Server = "Old";
			m_Window.AnswerDialog = f => DialogResult.OK;
			m_Window.Click("tsiToolsProjectMaintenance");
			Assert.Equal("Local", program.Server);
		}

		[Fact]
		public void OpenDataIsListedAndClosedThere()
		{
			Data data = OpenData();
			string[] listed = null;
			m_Window.AnswerDialog = f =>
			{
				ListView list = MainWindow.All<ListView>(f).Single();
				// The names are kept before closing, so the assert can check that the listing held
				// only this data.
				listed = list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
				// The first listed data is selected, then closed through the dialog's Close Data
				// button.
				list.Items[0].Selected = true;
				return MainWindow.Press(f, "Close Data");
			};
			m_Window.ClickMenu("tsiToolsViewOpenData");
			Assert.Equal(new[] { data.Label }, listed);
			Assert.Null(PanelOf(data));
			Assert.False(data.IsOpen);
			// The tile header's drop-down keeps no entry tagged with the closed data.
			Assert.DoesNotContain(m_Window.Field<List<ToolStripItem>>("m_ContentHeaderDropDownMenu"), i => i.Tag == data);
		}

		[Fact]
		public void OptionsDialogKeepsTheEditedOption()
		{
			EGOptions options = EGOptions.Instance;
			int before = options.MaxMRUItems;
			m_Window.AnswerDialog = f =>
			{
				((NumericUpDown)MainWindow.All<OptionsGeneralPanel>(f).Single().EditorOf("MaxMRUItems")).Value = before == 7 ? 6 : 7;
				return DialogResult.OK;
			};
			try
			{
				m_Window.Click("tsiToolsOptions");
				Assert.Equal(before == 7 ? 6 : 7, options.MaxMRUItems);
			}
			finally
			{
				// EGOptions.Instance is shared by later tests, so the value is restored even when
				// the assert fails.
				options.MaxMRUItems = before;
			}
		}

		#endregion

		#region Help

		[Fact]
		public void HelpSaysTheHelpIsNotInstalled()
		{
			KeepMessages();
			m_Window.Click("tsiHelpEGHelp");
			Assert.Contains("not installed", m_Messages.Single());
			// The Syntax Help item is hidden, not just disabled.
			Assert.False(m_Window.Field<ToolStripMenuItem>("tsiHelpSyntaxHelp").Available);
		}

		[Fact]
		public void WebPageSaysNothingOpensIt()
		{
			KeepMessages();
			m_Window.Click("tsiHelpWebEGHome");
			Assert.Single(m_Messages);
		}

		[Fact]
		public void AboutShowsTheVersion()
		{
			KeepMessages();
			m_Window.Click("tsiHelpAbout");
			// The pattern lets whitespace separate the name from "Version" and allows any number
			// of trailing ".0" groups after the version.
			Assert.Matches(@"^JalraLin\s+Version 4\.3(\.0)*$", m_Messages.Single());
		}

		#endregion

		#region Contextual tool bars

		[Fact]
		public void RefreshOfAResultRunsItsProgramAgainAndShowsTheNewResult()
		{
			ODSResult result = RunPrint("Ann,31\n");
			// The result takes the URL of the style that the HtmlStyleName option names.
			Assert.Equal(GARRETRA.EG.Controls.StyleEditor.StyleFinder.Create().Styles.Single(s => s.Name == GARRETRA.EG.Options.EGOptions.Instance.HtmlStyleName).Url, result.StyleReference);
			// An added row makes the rerun's output differ from the first run's output.
			File.AppendAllText(m_ServerFile, "Bob,42\n");
			ClickItem(ToolbarOf(result), "Refresh");
			// Refresh runs the program again in the background. The wait lasts until the result is
			// cached again and its file holds the new row's cell.
			Assert.True(m_Window.PumpUntil(() => result.IsCached && File.ReadAllText(result.LocalFilePath).Contains("<td>Bob</td>")));
			m_Window.Pump();
			Assert.Contains("Bob", MainWindow.All<TextBox>(PanelOf(result)).Single().Text);
			// Refresh updates the same result element rather than adding a second one.
			Assert.Same(result, m_Window.Project.GetElementList().OfType<ODSResult>().Single());

			// Saved with a report of it, then reopened once the temporary files are gone: the project still holds the result.
			ClickItem(ToolbarOf(result), "Create Report");
			// The project is saved with the result and a report of it. Both copies of the result
			// file are then deleted, so the reopened project has to supply the result itself.
			string path = Path.Combine(SharedEnvironment.ApplicationTempFolder, "results.egp");
			m_Window.Project.SaveAs(new SaveAsPath(new FileInfo(path)), null);
			File.Delete(result.LocalFilePath);
			File.Delete(result.ServerFilePath);
			m_Window.Call("OpenExistingProject", new DNADecoder(path));
			ODSResult reopened = m_Window.Project.GetChildren(m_Window.Project.GetElementList().OfType<CodeTask>().Single()).OfType<ODSResult>().Single();
			// The reopened result points to the same local path, and that file exists again with
			// the new row.
			Assert.Equal(result.LocalFilePath, reopened.LocalFilePath);
			Assert.Contains("<td>Bob</td>", File.ReadAllText(reopened.LocalFilePath));
			// The report's item refers to the reopened result instance, not to a separate copy.
			Assert.Same(reopened, m_Window.Project.GetElementList().OfType<ReportBuilderElement>().Single().Items.Single().ODSResult);
		}

		[Fact]
		public void ModifyTaskOfAProgramsResultOpensTheProgram()
		{
			ODSResult result = RunPrint("Ann,31\n");
			ClickItem(ToolbarOf(result), "Modify Task");
			// The program becomes the active view of its own tile, and no job is started by this.
			Assert.Same(result.GetParent(), MainForm.AllContentPanels.Single(p => p.BaseElement == result.GetParent()).ActiveViewPanel.Element);
			Assert.Equal(0, JobManager.ActiveJobCount);
		}

		[Fact]
		public void CreateReportAndSnapshotOfAResultHoldIt()
		{
			ODSResult result = RunPrint("Ann,31\n");
			ClickItem(ToolbarOf(result), "Create Report");
			ClickItem(ToolbarOf(result), "Create Report Snapshot");
			List<ReportBuilderElement> reports = m_Window.Project.GetElementList().OfType<ReportBuilderElement>().ToList();
			// The report comes first and the snapshot second, in the order they were made.
			Assert.Equal(new[] { false, true }, reports.Select(r => r.IsSnapshot));
			Assert.All(reports, r => Assert.Same(result, r.Items.Single().ODSResult));

			// Run again on more rows: the report follows its result, the snapshot keeps it as it was.
			File.AppendAllText(m_ServerFile, "Bob,42\n");
			ClickItem(ToolbarOf(result), "Refresh");
			Assert.True(m_Window.PumpUntil(() => File.ReadAllText(result.LocalFilePath).Contains("<td>Bob</td>")));
			// Opening the view and forcing an update makes the text reflect each report's current
			// content.
			Func<ReportBuilderElement, string> shown = r =>
			{
				m_Window.Call("OpenElementView", r);
				r.OnUpdateView(EventArgs.Empty);
				return MainWindow.All<RichTextBox>(PanelOf(r).View).Single().Text;
			};
			Assert.Contains("Bob", shown(reports[0]));
			Assert.DoesNotContain("Bob", shown(reports[1]));
			// The snapshot still holds the first run's row.
			Assert.Contains("Ann", shown(reports[1]));
		}

		[Fact]
		public void ModifyOfAResultOpensTheStoredProcessThatMadeIt()
		{
			StoredProcess process = new StoredProcess("Sales", FlowID);
			m_Window.Project.AddElement(process);
			// For a result produced by a stored process, the tool bar's Modify item names the
			// stored process.
			ClickItem(ToolbarOf(AddResult(process, ODSResult.ODSResultTypes.LST)), "Modify Stored Process");
			// ClosedDialogs lists the titles of the dialogs that were shown and closed.
			Assert.Contains("Stored Process", m_Window.ClosedDialogs);
		}

		[Fact]
		public void CreateReportSnapshotOfAReportCopiesItsResults()
		{
			ReportBuilderElement report = NewReport(NewProgram());
			ClickItem(ToolbarOf(report), "Create Report Snapshot");
			ReportBuilderElement snapshot = m_Window.Project.GetElementList().OfType<ReportBuilderElement>().Single(r => r.IsSnapshot);
			// The snapshot holds the same result elements as the report, in the same order.
			Assert.Equal(report.Items.Select(i => i.ODSResult), snapshot.Items.Select(i => i.ODSResult));
		}

		[Fact]
		public void ModifyReportInsertsReordersAndStylesItsItems()
		{
			ReportBuilderElement report = NewReport(NewProgram());
			ToolStrip bar = ToolbarOf(report);
			string image = Path.Combine(SharedEnvironment.ApplicationTempFolder, "logo.png");
			// This gives the Insert Image dialog an existing file to pick.
			File.WriteAllBytes(image, new byte[] { 137, 80, 78, 71, 0 });
			// The Insert Text dialog has a single text box, which receives the item's text.
			AnswerWith(f => { MainWindow.All<TextBox>(f).Single().Text = "Summary"; return DialogResult.OK; });
			ClickItem(bar, "Insert Text");
			// The editable combo box of the file dialog takes the path, and the Open button
			// accepts it.
			AnswerWith(f => { MainWindow.All<ComboBox>(f).First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = image; return MainWindow.Press(f, "Open"); });
			ClickItem(bar, "Insert Image");
			AnswerWith(f =>
			{
				ElementListPicker picker = MainWindow.All<ElementListPicker>(f).Single();
				// The assert below expects "Text: Summary" first, so the item at index 1 is moved
				// up one place, ahead of Results.
				picker.Chosen.SelectedIndex = 1;
				picker.MoveSelected(-1);
				return MainWindow.Press(f, "OK");
			});
			((ToolStripSplitButton)bar.Items["GARRETRAReport_ModifyReport"]).PerformButtonClick();
			m_Window.Pump();
			ClickItem(bar, "Remove All Page Breaks");
			// The first listed style is applied to every item. The assert below expects it to be
			// named Default.
			AnswerWith(f => { MainWindow.All<ListBox>(f).Single().SelectedIndex = 0; return MainWindow.Press(f, "OK"); });
			ClickItem(bar, "Apply Report Style to All Items");

			Assert.Equal(new[] { "Text: Summary", "Results", "logo.png" }, report.Items.Select(i => i.ToString()));
			Assert.All(report.Items, i => Assert.False(i.PageBreak));
			Assert.All(report.Items, i => Assert.Equal("Default", i.Style.Name));
			// A text item shows its text only, styled or not.
			Assert.StartsWith("Summary\n\n", MainWindow.All<RichTextBox>(PanelOf(report).View).Single().Text);
		}

		[Fact]
		public void ExportWritesTheReportFileWhichOpensWithItsTexts()
		{
			ReportBuilderElement report = NewReport(NewProgram());
			report.AddText("Sales up");
			// A new name in the user's profile folder keeps runs apart. The finally block deletes
			// the file.
			string name = "jobs-" + Guid.NewGuid().ToString("N") + ".srx";
			string target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), name);
			// The file dialog is pointed at the Local server's Files, given the name, and accepted
			// with OK.
			AnswerWith(f => { MainWindow.Choose(f, "Local", "Files"); MainWindow.All<TextBox>(f).First().Text = name; return MainWindow.Press(f, "OK"); });
			try
			{
				ClickItem(ToolbarOf(report), "Export Sales");
				// The export writes the file in the background, so the test waits for it to exist.
				Assert.True(m_Window.PumpUntil(() => File.Exists(target)));

				// File > Open > Report on it: its result, then its text.
				m_Window.Call("OpenElements", new[] { new DNADecoder(target) }, OpenAs.Default, true);
				ReportBuilderElement opened = m_Window.Project.GetElementList().OfType<ReportBuilderElement>().Single(r => r != report);
				// The result comes first, with its heading underlined by "=" signs and its
				// listing, then a blank line, then the text item.
				Assert.Matches(@"^Results\n=+\nObs x\s+1 1\n\nSales up\n", MainWindow.All<RichTextBox>(PanelOf(opened).View).Single().Text);
				// Locked by another program when it is shown again: it is not available.
				using (File.Open(target, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					opened.OnUpdateView(EventArgs.Empty);
				}
				Assert.Contains("not available", MainWindow.All<RichTextBox>(PanelOf(opened).View).Single().Text);
			}
			finally
			{
				File.Delete(target);
			}
		}

		[Fact]
		public void PageViewShowsTheReportByPages()
		{
			ReportBuilderElement report = NewReport(NewProgram());
			ToolStrip bar = ToolbarOf(report);
			ClickItem(bar, "Page View");
			GarretraReportView view = (GarretraReportView)PanelOf(report).View;
			Assert.Equal(GARRETRA.Report.Viewer.LayoutMode.Page, view.LayoutMode);
			Assert.True(((ToolStripButton)bar.Items["GARRETRAReport_PageView"]).Checked);
			AnswerWith(f =>
			{
				// The dialog is either the header or the footer editor, told apart by its label.
				// The header gets "Top" and the footer gets "Bottom".
				MainWindow.All<TextBox>(f).Single().Text = MainWindow.All<Label>(f).Single().Text.StartsWith("Header") ? "Top" : "Bottom";
				return DialogResult.OK;
			});
			ClickItem(bar, "Edit the header and footer of the report");
			string page = MainWindow.All<RichTextBox>(view).Single().Text;
			// Page view begins each page with the report's label and the page count, followed by
			// the header.
			Assert.StartsWith("Sales - Page 1 of 1\nTop\n", page);
			Assert.EndsWith("\nBottom\n\n", page);
		}

		[Fact]
		public void AdvancedReportingSaysTheReportBuilderIsNotInstalled()
		{
			KeepMessages();
			ClickItem(ToolbarOf(NewReport(NewProgram())), "Advanced Reporting");
			Assert.Contains("not installed", m_Messages.Single());
		}

		[Fact]
		public void EditDocumentChangesItsItems()
		{
			// The document starts with the first note only, so the picker only has to add the
			// second.
			Note first = NewNote(), second = NewNote();
			DocBuilderElement document = new DocBuilderElement("Summary", FlowID);
			document.ItemIDs.Add(first.ID);
			m_Window.Project.AddElement(document);
			m_Window.AnswerDialog = f =>
			{
				ElementListPicker picker = MainWindow.All<ElementListPicker>(f).Single();
				// The picker's Available list holds the elements themselves, so the second note is
				// selected by value.
				picker.Available.SelectedItem = second;
				picker.AddSelected();
				return MainWindow.Press(f, "OK");
			};
			ClickItem(ToolbarOf(document), "Edit Document");
			Assert.Equal(new[] { first.ID, second.ID }, document.ItemIDs);
		}

		[Fact]
		public void NextAndPreviousProblemSelectTheLogsWarningsAndErrors()
		{
			CodeTask program = NewProgram();
			m_Window.Call("SelectElement", program);
			m_Window.Click("tsiProgramRun");
			Assert.True(m_Window.PumpUntil(() => m_Window.Project.GetLog(program) != null));
			Log log = (Log)m_Window.Project.GetLog(program);
			// The log's text is replaced by one line of each kind. OnUpdateView pushes the new
			// text into the open editor.
			log.Text = "WARNING: one\nNOTE: two\nERROR: three";
			log.OnUpdateView(EventArgs.Empty);
			ToolStrip bar = ToolbarOf(log);
			EnhancedEditorView view = (EnhancedEditorView)PanelOf(log).View;
			// Only the WARNING and ERROR lines are ever selected. Next goes to ERROR, Previous
			// back to WARNING, and Next to ERROR again, while the NOTE line is passed over.
			ClickItem(bar, "Go to the next warning or error in the log");
			Assert.Equal("ERROR: three", view.RunSelection);
			ClickItem(bar, "Go to the previous warning or error in the log");
			Assert.Equal("WARNING: one", view.RunSelection);
			ClickItem(bar, "Go to the next warning or error in the log");
			Assert.Equal("ERROR: three", view.RunSelection);
		}

		[Fact]
		public void PropertiesOfANoteShowItsNameAndFlow()
		{
			Note note = NewNote();
			string shown = null;
			// The Properties dialog must be a LargeMessageForm. Any other form fails the cast.
			m_Window.AnswerDialog = f => { shown = ((LargeMessageForm)f).Message; return DialogResult.OK; };
			ClickItem(ToolbarOf(note), "Properties");
			Assert.Contains("Name: " + note.Label, shown);
			Assert.Contains("Process flow: " + note.GetContainer().Label, shown);
		}

		[Fact]
		public void ProcessFlowPropertiesCountTheFlowsItems()
		{
			NewNote();
			m_Window.Call("ShowProcessFlow");
			string shown = null;
			m_Window.AnswerDialog = f => { shown = ((LargeMessageForm)f).Message; return DialogResult.OK; };
			ClickItem(m_Window.Field<ToolStrip>("tsProcessFlowToolStrip"), "Process Flow Properties");
			// The single note made above is the one item counted in the flow.
			Assert.Contains("Items: 1", shown);
		}

		[Fact]
		public void ZoomSetsTheProcessFlowsScale()
		{
			m_Window.Call("ShowProcessFlow");
			ClickItem(m_Window.Field<ToolStrip>("tsProcessFlowToolStrip"), "50%");
			// The tool bar's 50% item sets the view's zoom to 0.5.
			Assert.Equal(0.5, m_Window.Field<ProcessFlowView>("pcsFlowView").ProcessView.Zoom);
		}

		#endregion

		#region Docked views and workspace

		[Fact]
		public void SelectingAnItemInTheProjectTreeSelectsItInTheFlow()
		{
			Note note = NewNote();
			Tree(TreeViewEventType.SelectionChanged, note);
			// A selection made in the project tree is carried over to the flow view's selection.
			Assert.Contains(note, FlowView.ProcessView.GetSelectedElements());
		}

		[Fact]
		public void ProcessFlowButtonShowsTheChosenFlow()
		{
			Element first = (Element)m_Window.Call("GetDefaultProcessFlow");
			m_Window.Click("tsiFileNewProcessFlow");
			// A new flow becomes the active one, which the drop-down of the flow button can switch
			// away from.
			Assert.NotSame(first, FlowView.ActiveFlow);
			ToolStripDropDownItem button = m_Window.Field<ToolStripDropDownItem>("tsbProcessFlow");
			// Each drop-down item is tagged with its flow, so the item tagged with the first flow
			// is clicked.
			button.DropDownItems.Cast<ToolStripItem>().Single(i => i.Tag == first).PerformClick();
			Assert.Same(first, FlowView.ActiveFlow);
		}

		[Fact]
		public void TaskListLaunchesTheQueryBuilderOnTheActiveData()
		{
			OpenData();
			m_Window.ClickMenu("tsiViewTaskList");
			TaskListView tasks = m_Window.Field<TaskListView>("taskListView");
			// View > Task List gives the task list the focus.
			Assert.True(tasks.ContainsFocus);
			m_Window.AnswerDialog = f => MainWindow.Press(f, "OK");
			// The Query Builder works on the data opened above. OK accepts its dialog, and a Query
			// element is added.
			tasks.OpenTask(tasks.ListedTasks.Single(t => t.Name == "Query Builder..."));
			Assert.Single(m_Window.Project.GetElementList().OfType<Query>());
		}

		[Fact]
		public void ServerListAddsTheOpenedDataSet()
		{
			Data data = OpenServerData();
			Assert.Equal("Local", data.Server);
			Assert.Contains(data, m_Window.Project.GetElementList());
		}

		[Fact]
		public void GarretraFoldersSayNoRepositoryIsConnected()
		{
			m_Window.ClickMenu("tsiViewGarretraFolders");
			Control folders = m_Window.Field<Control>("garretraFolderView");
			// Before any profile connects, the docking panel shows the not-connected status text.
			Assert.Equal(SR.GetString("NotConnectedStatus"), ((DockingPanel)folders.Parent).Message);
			m_Window.ConnectProfile(true);
			try
			{
				SdsTree tree = MainWindow.All<SdsTree>(folders).Single();
				// The folder tree fills in the background after the connection. The finally block
				// disconnects so later tests start unconnected.
				Assert.True(m_Window.PumpUntil(() => tree.Nodes.Count > 0));
				Assert.Equal(new[] { "My Folder", "Shared Data" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
			}
			finally
			{
				m_Window.ConnectProfile(false);
			}
		}

		[Fact]
		public void TaskStatusShowsTheRunningProgram()
		{
			CodeTask program = NewProgram();
			EGStatusBar bar = m_Window.Field<EGStatusBar>("m_StatusBar");
			RunHeld(program, () =>
			{
				// While the job is held, the status bar names the running program.
				Assert.True(m_Window.PumpUntil(() => bar.StatusMessage.Contains(program.Label)));
				m_Window.ClickMenu("tsiViewTaskStatus");
				Assert.True(m_Window.Field<TaskStatusView>("taskStatusView").ContainsFocus);
			});
			// The status message is cleared once the job ends.
			Assert.Equal(string.Empty, bar.StatusMessage);
		}

		[Fact]
		public void PromptsListBrowsesTheServersData()
		{
			string server, libref, member, sbip, label;
			// With no answer set, the browse dialog titled "Pick data" closes without a choice, so
			// the method returns false.
			bool chosen = m_Window.Field<PromptsListView>("promptsListView").BrowseForDataSource(m_Window.Form, "Pick data", "PromptData", out server, out libref, out member, out sbip, out label);
			Assert.False(chosen);
			Assert.Equal(new[] { "Pick data" }, m_Window.ClosedDialogs);
		}

		[Fact]
		public void TileHeaderReopensAnItemShownBefore()
		{
			Note first = NewNote();
			NewNote();
			// get_SelectedWorkspace is the getter of a private property, called by name.
			ContentPanel tile = (ContentPanel)m_Window.Call("get_SelectedWorkspace");
			// The tile's header is its private m_HeaderButton. Its drop-down lists the items shown
			// in the tile, each one tagged with its element.
			ToolStripDropDownButton header = (ToolStripDropDownButton)typeof(ContentPanel).GetField("m_HeaderButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tile);
			header.ShowDropDown();
			header.DropDownItems.Cast<ToolStripItem>().Single(i => i.Tag == first).PerformClick();
			m_Window.Pump();
			Assert.Same(first, tile.ActiveViewPanel.Element);
		}

		[Fact]
		public void ClosedNoteIsOpenedFromTheTreeAndEditedInItsView()
		{
			Note note = NewNote();
			// Closing the panel leaves the note without a view, so PanelOf gives null.
			PanelOf(note).Close();
			Assert.Null(PanelOf(note));
			Tree(TreeViewEventType.OpenElement, note);
			// Editing the view's rich text box writes straight through to note.Text.
			MainWindow.All<RichTextBox>(PanelOf(note).View).Single().Text = "Check the totals";
			Assert.Equal("Check the totals", note.Text);
		}

		[Fact]
		public void SystemViewerSaysNothingOpensTheFile()
		{
			string path = Path.Combine(SharedEnvironment.ApplicationTempFolder, "notes.txt");
			File.WriteAllText(path, "text");
			// A plain-text external file is added to the project, so the tree can offer to open it
			// with the system viewer.
			ExternalFile file = new ExternalFile(new DNADecoder(path), ExternalFileType.PLAINTEXT, m_Window.Project);
			m_Window.Project.AddElement(file);
			KeepMessages();
			Tree(TreeViewEventType.OpenElementWithSystemViewer, file);
			// Opening it must show exactly one message, and that message must not be empty.
			Assert.NotEmpty(m_Messages.Single());
		}

		[Fact]
		public void OpenInEditorOffersToPublishTheItem()
		{
			// ContextItem finds the item in the flow view's context menu for the new note.
			MainWindow.ContextItem(FlowView.ProcessView, NewNote(), "Publish...").PerformClick();
			m_Window.Pump();
			Assert.Equal(new[] { "Publish" }, m_Window.ClosedDialogs);
		}

		[Fact]
		public void NaturalLanguageViewSaysTheTaskIsNotInstalled()
		{
			// A task of a project made where its add-in is installed (read as the project file is read).
			EGTask task = (EGTask)Activator.CreateInstance(typeof(EGTask), true);
			task.Container = FlowID;
			m_Window.Project.AddElement(task);
			// The view type is read first, so the test can show the failed command leaves it
			// unchanged.
			ViewType before = task.CurrentViewType;
			KeepMessages();
			MainWindow.ContextItem(m_Window.Field<ProjectTreeView>("prjTreeView"), task, "Open Natural Language View").PerformClick();
			m_Window.Pump();
			Assert.Contains("is not installed", m_Messages.Single());
			Assert.Equal(before, task.CurrentViewType);
		}

		[Fact]
		public void WriteCodeToTheStoredProcessSaysItIsNotInTheRepository()
		{
			// The stored process wraps the program, and GetParent below returns that program.
			StoredProcess process = new StoredProcess(NewProgram());
			m_Window.Project.AddElement(process);
			// Several prompts may come, and each is answered Yes. The last one shown holds the
			// repository message.
			m_Window.AnswerDialog = f => { m_Messages.Add(MainWindow.MessageOf(f)); return DialogResult.Yes; };
			MainWindow.ContextItem(m_Window.Field<ProjectTreeView>("prjTreeView"), process, "Write Code to Server...").PerformClick();
			m_Window.Pump();
			Assert.Contains("is not in the metadata repository", m_Messages.Last());

			// Registered in the repository of a connected profile, its code is written there and read back.
			string name = "sp" + Guid.NewGuid().ToString("N");
			m_Window.ConnectProfile(true);
			try
			{
				OMFolder folder = (OMFolder)MetadataHelper.Broker.Root.GetDeferredCollection(typeof(OMFolder))["My Folder"];
				// The stored process is registered in My Folder with placeholder code, and the
				// element's DNA is pointed at it.
				process.DNA = folder.AddStoredProcess(name, "data old; run;", "Local").DNA;
				m_Window.AnswerDialog = f => DialogResult.Yes;
				Tree(TreeViewEventType.WriteCodeToStoredProcessServer, process);
				// Reading the stored process back from the repository by its DNA shows that the
				// program's code, with "x = 1", was written there.
				GARRETRA.EG.SDS.Model.StoredProcess saved = (GARRETRA.EG.SDS.Model.StoredProcess)GARRETRA.EG.SDS.Model.Base.FromDNA(process.DNA);
				Assert.Contains("x = 1", saved.Code);
				saved.Code = "data b; run;";
				m_Window.Call("OpenElementView", process.GetParent());
				// Synchronizing pulls the repository's code back into the program and into its
				// open editor, which was opened just before.
				Tree(TreeViewEventType.SynchronizeWithStoredProcessServer, process);
				Assert.Equal("data b; run;", ((CodeTask)process.GetParent()).SubmitString);
				Assert.Contains(MainWindow.All<GARRETRA.EG.ProjectElementViews.EnhancedEditorView>(m_Window.Form), v => v.Element == process.GetParent() && v.EditorText == "data b; run;");
			}
			finally
			{
				File.Delete(Path.Combine(GARRETRAInterop.MetadataServer.RepositoryFolder, "My Folder", name + ".GARRETRA_IE_STORED_PROCESS"));
				m_Window.ConnectProfile(false);
			}
		}

		#endregion

		#region Status bar

		private ToolStripItem StatusPanel(int index)
		{
			// The index picks a status bar item. These tests use 1 as details, 3 as functions and
			// 4 as repository.
			return m_Window.Field<EGStatusBar>("m_StatusBar").Items[index];
		}

		[Fact]
		public void DetailsPanelShowsTheTaskStatusOverAMaximizedWorkspace()
		{
			// Maximizing the workspace hides the task status view. Clicking the details panel
			// shows it with focus and ends the maximized state.
			m_Window.ClickMenu("tsiViewMaximizeWorkspace");
			Assert.False(m_Window.Field<TaskStatusView>("taskStatusView").Visible);
			StatusPanel(1).PerformClick();
			Assert.True(m_Window.Field<TaskStatusView>("taskStatusView").ContainsFocus);
			Assert.False(m_Window.Field<DockingManager>("dockingManager").WorkspaceMaximized);
		}

		[Fact]
		public void FunctionsPanelSaysEveryFunctionIsAllowed()
		{
			KeepMessages();
			StatusPanel(3).PerformClick();
			Assert.Equal(new[] { SR.GetString("StatusBar.Functions.All") }, m_Messages);
		}

		[Fact]
		public void RepositoryPanelShowsTheProfilesThenConnects()
		{
			StatusPanel(4).PerformClick();
			// Without an answer, the Connection Profiles dialog closes and the panel stays "Not
			// connected".
			Assert.Equal(new[] { "Connection Profiles" }, m_Window.ClosedDialogs);
			Assert.Equal("Not connected", StatusPanel(4).Text);
		}

		#endregion

		#region Other

		[Fact]
		public void SwitchingTheProfileWarnsAndClosesTheViews()
		{
			Note note = NewNote();
			ProviderChangeEventArgs change = new ProviderChangeEventArgs(MetadataHelper.Broker.MetadataConfiguration.ActiveProvider);
			// No answer is set yet, so the handler cancels the change and the note's view stays
			// open. Answering OK below lets the change go on, and the view closes.
			m_Window.Call("MetadataConfiguration_ProviderChanging", null, change);
			Assert.True(change.Cancel);
			Assert.NotNull(PanelOf(note));
			m_Window.AnswerDialog = f => DialogResult.OK;
			change = new ProviderChangeEventArgs(MetadataHelper.Broker.MetadataConfiguration.ActiveProvider);
			m_Window.Call("MetadataConfiguration_ProviderChanging", null, change);
			Assert.False(change.Cancel);
			Assert.Null(PanelOf(note));
			// The views close under the profile manager too (a modal dialog, the case where Mono's Form.Close skips them).
			ContentViewPanel panel = PanelOf(NewNote());
			bool closed = false;
			// While the profile manager's dialog is open, the view is closed from inside the
			// answer and the result is kept. The dialog is then cancelled.
			m_Window.AnswerDialog = f => { closed = panel.UnassignAndCloseElementView(); return DialogResult.Cancel; };
			StatusPanel(4).PerformClick();
			Assert.True(closed);
		}

		[Fact]
		public void AServerThatAsksForALoginConnectsWithTheCredentialsGivenInTheWindow()
		{
			// The server asks for a user name and password when it connects.
			Server server = new Server("JobTestLogin", "localhost", null, new List<KeyValuePair<string, string>>(), GARRETRA.EG.SDS.Model.Connectable.eLoginStyle.USER_PASSWORD);
			// A server connection asks from the job's worker thread.
			Action connect = () =>
			{
				// The connection failing with SDSException ends the thread quietly. PumpUntil
				// keeps the UI thread dispatching, so the credentials dialog raised for the worker
				// can be answered.
				Thread worker = new Thread(() => { try { server.Connect(); } catch (GARRETRA.EG.SDS.SDSException) { } });
				worker.Start();
				Assert.True(m_Window.PumpUntil(() => !worker.IsAlive));
			};
			// With no answer set, the first attempt does not connect.
			connect();
			Assert.False(server.IsConnected);
			m_Window.AnswerDialog = f =>
			{
				((CredentialsDialog)f).UserNameBox.Text = "ann";
				((CredentialsDialog)f).PasswordBox.Text = "secret";
				return MainWindow.Press(f, "OK");
			};
			connect();
			Assert.True(server.IsConnected);
			// One Credentials dialog was shown for each of the two attempts.
			Assert.Equal(new[] { "Credentials", "Credentials" }, m_Window.ClosedDialogs);
			server.Close();
			connect();
			// After Close, connecting again shows no third dialog, yet the server connects.
			Assert.Equal(2, m_Window.ClosedDialogs.Count);
			Assert.True(server.IsConnected);
			server.Close();
		}

		[Fact]
		public void RunAsksTheProjectParametersItUses()
		{
			// CITY has the prompt "Which city?" and the default "Rome". The program below uses
			// &CITY, so the run asks for it.
			m_Window.Project.Parameters.ParametersCollection.Add(new ParameterWrapper("CITY", "Which city?", "Rome"));
			CodeTask program = NewProgram();
			program.SubmitString = "data a; city = \"&CITY\"; run;";
			// The parameters dialog has one text box, and its answer overrides the default.
			m_Window.AnswerDialog = f => { MainWindow.All<TextBox>(f).Single().Text = "Oslo"; return MainWindow.Press(f, "OK"); };
			m_Window.Call("SelectElement", program);
			m_Window.ClickMenu("tsiProgramRun");
			Assert.True(m_Window.PumpUntil(() => m_Window.Project.GetLog(program) != null));
			// The log shows the answered value being assigned to the macro variable before the
			// code runs.
			Assert.Contains("%let CITY=Oslo;", ((Log)m_Window.Project.GetLog(program)).Text);
			Assert.Equal(new[] { "Project Parameters" }, m_Window.ClosedDialogs);
		}

		[Fact]
		public void AutosaveKeepsARecoveryCopyOfTheProject()
		{
			NewNote();
			EGProjectRecoveryManager recovery = m_Window.Field<EGProjectRecoveryManager>("m_ProjectRecoveryManager");
			// The timer's tick saves one recoverable copy. DisableProjectRecovery removes it
			// again, bringing the count back to its start.
			int before = recovery.RecoverableProjects.Count;
			try
			{
				m_Window.Call("projectRecoveryTimer_Tick", null, EventArgs.Empty);
				Assert.Equal(before + 1, recovery.RecoverableProjects.Count);
			}
			finally
			{
				m_Window.Call("DisableProjectRecovery");
			}
			Assert.Equal(before, recovery.RecoverableProjects.Count);
		}

		[Fact]
		public void OpeningAProjectRunsItsAutoexecFlowWhenTheUserAgrees()
		{
			// A process flow labelled Autoexec holding one program is saved. Answering Yes on
			// reopening makes that program run.
			ContainerElement autoexec = m_Window.Project.AddContainer(ContainerType.Pfd);
			autoexec.Label = "Autoexec";
			m_Window.Project.AddElement(new CodeTask("Start", autoexec.ID) { SubmitString = "data start; run;" });
			string path = Path.Combine(SharedEnvironment.ApplicationTempFolder, "autoexec.egp");
			m_Window.Project.SaveAs(new SaveAsPath(new FileInfo(path)), null);
			m_Window.AnswerDialog = f => DialogResult.Yes;
			m_Window.Call("OpenExistingProject", new DNADecoder(path));
			// The reopened project holds only the Start program.
			CodeTask start = m_Window.Project.GetElementList().OfType<CodeTask>().Single();
			Assert.True(m_Window.PumpUntil(() => m_Window.Project.GetLog(start) != null));
		}

		[Fact]
		public void DisconnectingAServerClosesItsData()
		{
			Data data = OpenServerData();
			Server server = (Server)new Broker().Root.Servers["Local"];
			m_Window.AnswerDialog = f => DialogResult.Yes;
			// Yes answers the disconnect prompt. Disconnect then returns true, and the data's view
			// is closed.
			Assert.True(server.Disconnect());
			Assert.Null(PanelOf(data));
		}

		[Fact]
		public void ALargeResultIsNotDownloadedWhenTheUserSaysNo()
		{
			int kept = EGOptions.Instance.ResultsSizeThreshold;
			// A threshold of 1 makes the result of the 30000-row run exceed it. The finally block
			// restores the shared option.
			EGOptions.Instance.ResultsSizeThreshold = 1;
			m_Window.AnswerDialog = f => { m_Messages.Add(MainWindow.MessageOf(f)); return DialogResult.No; };
			try
			{
				// The rows run from "N0,0" to "N29999,29999", each on its own line.
				ODSResult result = RunPrint(string.Concat(Enumerable.Range(0, 30000).Select(i => "N" + i + "," + i + "\n")));
				Assert.Contains("bytes long", m_Messages.Single());
				Assert.False(result.IsCached);
				// The declined result stays uncached, and its view shows a download stub in its
				// place.
				Assert.Single(MainWindow.All<DownloadStubControl>(PanelOf(result)));
			}
			finally
			{
				EGOptions.Instance.ResultsSizeThreshold = kept;
			}
		}

		[Fact]
		public void TheWindowsPlaceIsKeptForTheNextStart()
		{
			// SaveSettings writes this file. It is deleted afterwards so the saved position does
			// not carry into later starts.
			string file = SharedEnvironment.ApplicationDataFolder + @"\Settings.xml";
			Rectangle kept = m_Window.Form.Bounds;
			try
			{
				m_Window.Form.Bounds = new Rectangle(40, 30, 900, 600);
				m_Window.Call("SaveSettings");
				m_Window.Form.Bounds = kept;
				// Clearing the private settings field means LoadMainFormPosition starts without
				// the settings object SaveSettings used, and the position must still come back.
				typeof(MainForm).GetField("settings", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(m_Window.Form, null);
				m_Window.Call("LoadMainFormPosition");
				Assert.Equal(new Rectangle(40, 30, 900, 600), m_Window.Form.Bounds);
			}
			finally
			{
				File.Delete(file);
				m_Window.Form.Bounds = kept;
			}
		}

		[Fact]
		public void StopIsEnabledWhileAJobRuns()
		{
			CodeTask program = NewProgram();
			// The Stop item on the program's own tool bar is checked alongside the Program menu's
			// Stop. Both must be enabled while the job is held, and the tool bar item must be
			// disabled after it ends.
			ToolStripItem stop = Find(ToolbarOf(program).Items, "Stop");
			RunHeld(program, () => Assert.True(m_Window.PumpUntil(() => stop.Enabled && m_Window.Field<ToolStripItem>("tsiProgramStop").Enabled)));
			Assert.False(stop.Enabled);
		}

		#endregion

	}
}
