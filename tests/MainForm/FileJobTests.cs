using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GARRETRA.EG.Controls;
using GARRETRA.EG.DataAccess;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.Shared;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.ProjectElements.Services;
using GARRETRA.EnhancedEditor;
using GARRETRA.Shared.FileSelectionDialogs;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using Xunit;
using IDatasetCopy = GARRETRA.EG.SDS.Model.IDatasetCopy;
using Library = GARRETRA.EG.SDS.Model.Library;
using LibraryMember = GARRETRA.EG.SDS.Model.LibraryMember;
using Server = GARRETRA.EG.SDS.Model.Server;
using Broker = GARRETRA.EG.SDS.Model.Broker;

namespace GARRETRA.EG.JalraLin.Tests.MainWindowJobs
{
	/// <summary>
	/// The jobs of the File menu and the drag-and-drop jobs, each run through the main window. The file dialogs
	/// cannot be filled: a test asserts them by their title, then calls the worker they feed with what a user picks.
	/// </summary>
	[Collection("Main window")]
	public class FileJobTests : IDisposable
	{
		private const string Code = "data a; x = 1; run;";
		private readonly MainWindow m_Window;
		/// <summary>
		/// A new GUID per instance keeps test runs from sharing files. Dispose deletes the folder
		/// with everything in it.
		/// </summary>
		private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "filejobs-" + Guid.NewGuid().ToString("N"));
		private readonly List<string> m_Messages = new List<string>();

		public FileJobTests(MainWindow window)
		{
			m_Window = window;
			// The window is shared by the collection, so each test starts on a fresh project,
			// whatever the previous test left.
			m_Window.NewProject();
			Directory.CreateDirectory(m_Folder);
		}

		public void Dispose()
		{
			// Without this, the next test would still have this test's answers, and its m_Messages
			// would get the texts.
			m_Window.AnswerDialog = null;
			Directory.Delete(m_Folder, true);
		}

		/// <summary>
		/// Answers the next dialogs: a message box with <paramref name="answer"/>, its text kept in m_Messages;
		/// any other dialog by <paramref name="fill"/> (without it, like a message box, with its title kept).
		/// </summary>
		private void Answer(DialogResult answer, Func<Form, DialogResult> fill = null)
		{
			m_Window.AnswerDialog = f =>
			{
				// Message boxes always take the answer branch, even when fill is given, so fill
				// only ever sees the other dialogs. The check is by the type's full name.
				if (fill != null && !f.GetType().FullName.StartsWith("System.Windows.Forms.MessageBox"))
					return fill(f);
				m_Messages.Add(MainWindow.MessageOf(f));
				return answer;
			};
		}

		/// <summary>A new program of the default flow with the code, made the active element.</summary>
		private CodeTask NewProgram()
		{
			m_Window.Click("tsiFileNewProgram");
			// Last, because the project may already hold programs; each call adds one.
			CodeTask program = m_Window.Project.GetElementList().OfType<CodeTask>().Last();
			program.SubmitString = Code;
			m_Window.Call("SelectElement", program);
			// The print and send-to commands act on the focused control.
			Editor.Focus();
			return program;
		}

		/// <summary>The editor of the program just opened (it has the focus, so the print and send-to commands go to it).</summary>
		private Control Editor
		{
			get { return MainWindow.All<EnhancedEditorControl>((Control)m_Window.Call("get_ControlWithFocus")).First(); }
		}

		/// <summary>A file of the test folder with that text.</summary>
		private DNADecoder FileWith(string name, string text)
		{
			string path = Path.Combine(m_Folder, name);
			File.WriteAllText(path, text);
			return new DNADecoder(path);
		}

		/// <summary>Clicks the item and gives the kinds of places the open dialog it shows offers (the dialog is cancelled).</summary>
		private List<string> FilespacesOffered(string item)
		{
			List<string> offered = new List<string>();
			m_Window.AnswerDialog = f =>
			{
				// Only the kinds of places are kept; the dialog is cancelled, so nothing opens.
				offered.AddRange(((FileOpenDialog)f).Filespaces.Select(s => s.GetType().Name));
				return DialogResult.Cancel;
			};
			m_Window.Click(item);
			return offered;
		}

		/// <summary>The current project with a note, saved to a project file; its decoder.</summary>
		private DNADecoder SavedProject()
		{
			m_Window.Click("tsiFileNewNote");
			DNADecoder file = new DNADecoder(Path.Combine(m_Folder, "saved.egp"));
			// The project takes its label from this file name; tests expect "saved".
			m_Window.Project.SaveAs(new SaveAsPath(new FileInfo(file.GetProperty(DNADecoder.eProperties.FULLNAME_PC))), file);
			return file;
		}

		#region New

		[Fact]
		public void NewProjectAsksToSaveTheChangesThenStartsAnEmptyProject()
		{
			m_Window.Click("tsiFileNewNote");
			ProjectCollection old = m_Window.Project;

			Answer(DialogResult.No);
			m_Window.Click("tsiFileNewProject");

			// One message: the question about the note's changes.
			Assert.Single(m_Messages);
			Assert.NotSame(old, m_Window.Project);
			// A new project holds only its process flow.
			Assert.IsType<PFD>(m_Window.Project.GetElementList().Single());
			// The new project, untouched, closes without a question.
			m_Window.Click("tsiFileCloseProject");
			// Still one: closing the untouched new project asks nothing.
			Assert.Single(m_Messages);
			Assert.Null(m_Window.Project);
		}

		[Fact]
		public void NewDataAddsTheDataSetNamedInTheWizard()
		{
			m_Window.AnswerDialog = f =>
			{
				NewDataWizard wizard = (NewDataWizard)f;
				wizard.NameBox.Text = "PEOPLE";
				return MainWindow.Press(wizard, "OK");
			};
			m_Window.Click("tsiFileNewData");

			Data data = m_Window.Project.GetElementList().OfType<Data>().Single();
			Assert.Equal("PEOPLE", data.Member);
		}

		[Fact]
		public void NewProgramAddsAProgramAndOpensItsEditor()
		{
			m_Window.Click("tsiFileNewProgram");

			CodeTask program = m_Window.Project.GetElementList().OfType<CodeTask>().Single();
			Assert.NotNull(m_Window.Call("FindElementView", program));
		}

		[Fact]
		public void NewReportAddsAReportAndOpensIt()
		{
			m_Window.Click("tsiFileNewReport");

			ReportBuilderElement report = m_Window.Project.GetElementList().OfType<ReportBuilderElement>().Single();
			Assert.NotNull(m_Window.Call("FindElementView", report));
		}

		[Fact]
		public void NewStoredProcessNeedsAMetadataFolderToRegisterIn()
		{
			Answer(DialogResult.OK, f =>
			{
				MainWindow.All<TextBox>(f).Single(b => b.Multiline).Text = Code;
				return MainWindow.Press(f, "Save");
			});
			m_Window.Click("tsiFileNewStoredProcess");

			// The stored process dialog is the first one closed; the message about the folder
			// comes after it.
			Assert.Equal(new[] { "Stored Process" }, m_Window.ClosedDialogs.Take(1));
			Assert.Contains("no folder to keep the stored process in", Assert.Single(m_Messages));
			Assert.Empty(m_Window.Project.GetElementList().OfType<StoredProcess>());
		}

		[Fact]
		public void NewNoteAddsANoteToTheFlowAndOpensIt()
		{
			m_Window.Click("tsiFileNewNote");

			Note note = m_Window.Project.GetElementList().OfType<Note>().Single();
			Assert.Equal(m_Window.Project.ContainerList[0].ID, note.Container);
			Assert.NotNull(m_Window.Call("FindElementView", note));
		}

		[Fact]
		public void NewProcessFlowAddsAFlowAndMakesItActive()
		{
			m_Window.Click("tsiFileNewProcessFlow");

			Assert.Equal(2, m_Window.Project.ContainerList.Count);
			Assert.Same(m_Window.Project.ContainerList[1], m_Window.Field<ProcessFlowView>("pcsFlowView").ActiveFlow);
			// The content header and the tool bar name the new flow.
			ContentPanel tile = (ContentPanel)m_Window.Call("GetContentPanelForView", m_Window.Field<object>("m_ProcessFlowViewPanel"));
			Assert.Equal(new[] { "Process Flow (2)", "Process Flow (2)" }, new[] { tile.HeaderText, m_Window.Field<ToolStripItem>("tsbProcessFlow").Text });
			// Another new flow while the flow is shown: its tab names it too.
			m_Window.Click("tsiFileNewProcessFlow");
			Assert.Equal("Process Flow (3)", MainWindow.All<TabControl>(tile).Single().SelectedTab.Text);
		}

		[Fact]
		public void NewOrderedListKeepsTheItemsChosenInTheDialog()
		{
			CodeTask program = NewProgram();
			m_Window.AnswerDialog = f =>
			{
				OrderedListDialog dialog = (OrderedListDialog)f;
				// The first available item is the program just made.
				dialog.Items.Available.SelectedIndex = 0;
				dialog.Items.AddSelected();
				return MainWindow.Press(dialog, "Save");
			};
			m_Window.Click("tsiFileNewOrderedList");

			OrderList list = m_Window.Project.GetElementList().OfType<OrderList>().Single();
			Assert.Equal(new[] { program.ID }, list.ItemIDs);
		}

		#endregion

		#region Open

		[Fact]
		public void OpenProjectShowsTheOpenDialogAndOpensTheChosenFile()
		{
			DNADecoder file = SavedProject();
			m_Window.Click("tsiFileOpenProject");
			// The Open dialog is shown and closed unfilled. The test then opens the file as the
			// dialog would.
			Assert.Equal(new[] { "Open" }, m_Window.ClosedDialogs);

			// Every question on the way is answered No.
			m_Window.AnswerDialog = f => DialogResult.No;
			m_Window.Call("OpenExistingProject", file);

			Assert.Equal("saved", m_Window.Project.Label);
			Assert.Single(m_Window.Project.GetElementList().OfType<Note>());

			// A file that is not a project: a new, empty project instead, as the message says.
			Answer(DialogResult.No);
			m_Window.Call("OpenExistingProject", FileWith("bad.egp", "not a project"));
			Assert.Contains("is not a valid project file", m_Messages.Single());
			Assert.IsType<PFD>(m_Window.Project.GetElementList().Single());

			// A damaged file, an import's output data element missing: the import opens, saying the data is gone.
			m_Window.Call("OpenExistingProject", FileWith("damaged.egp", "<JalraLinProject Version=\"4.3\" ID=\"p\"><Elements>"
				+ "<Element Type=\"PFD\" ContainerType=\"Pfd\" ID=\"f\" Label=\"Flow\" Container=\"\" />"
				+ "<Element Type=\"ImportTask\" ID=\"i\" Label=\"Import\" Container=\"f\"><OutputLibrary>WORK</OutputLibrary><OutputMember>gone</OutputMember></Element>"
				+ "<Element Type=\"Log\" ID=\"l\" Label=\"Import Log\" Container=\"f\" Parent=\"i\"><Text>1 run;</Text></Element>"
				+ "<Element Type=\"ShortCutToData\" Leaf=\"Output\" Reference=\"gone\" ID=\"s\" Label=\"WORK.gone\" Container=\"f\" Parent=\"i\" /></Elements></JalraLinProject>"));
			// Messages from opening the damaged file are dropped, so the Single below sees only
			// what opening the import says.
			m_Messages.Clear();
			m_Window.Call("OnProcessFlowViewEvent", m_Window.Field<ProcessFlowView>("pcsFlowView"),
				new ProcessFlowEventArgs(ProcessFlowEventType.OpenElement, m_Window.Project.GetElementList().OfType<ImportTask>().Single(), null));
			Assert.Contains("no longer exists", m_Messages.Single());
		}

		[Fact]
		public void OpenDataShowsTheOpenDialogAndAddsTheChosenTable()
		{
			LibraryMember member = ServerData("TYPED");
			string shown = null;
			m_Window.AnswerDialog = f =>
			{
				// From the top of the servers (Folders, then Servers), the names typed: Local, MYDATA, the table's path.
				ComboBox places = MainWindow.All<ComboBox>(f).Last();
				// Setting 2 first makes the move to 1 a change, so the selection event fires even
				// if 1 was already chosen.
				places.SelectedIndex = 2;
				places.SelectedIndex = 1;
				TextBox name = MainWindow.All<TextBox>(f).Single();
				foreach (string typed in new[] { "Local", "MYDATA" })
				{
					name.Text = typed;
					MainWindow.Press(f, "OK");
				}
				// The combo box's text, then each distinct second-column value of the list. For
				// example: "Local:MYDATA Data".
				shown = places.Text + " " + string.Join(" ", MainWindow.All<ListView>(f).Single().Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).Distinct());
				name.Text = Path.Combine(((Library)member.Parent).Path, "typed");
				return MainWindow.Press(f, "OK");
			};
			try
			{
				m_Window.Click("tsiFileOpenData");
			}
			finally
			{
				// In finally, so the data set is removed from the server library even when the
				// click throws.
				File.Delete(Path.Combine(((Library)member.Parent).Path, "TYPED.csv"));
			}
			Assert.Equal("Local:MYDATA Data", shown);
			Assert.Equal("TYPED", m_Window.Project.GetElementList().OfType<Data>().Single().Member);
		}

		[Fact]
		public void OpenProgramAddsTheProgramOfTheFileAndRemembersIt()
		{
			m_Window.Click("tsiFileOpenProgram");
			Assert.Equal(new[] { "Open" }, m_Window.ClosedDialogs);

			DNADecoder file = FileWith("prog." + CodeTask.ProgramExtension, Code);
			m_Window.Call("OpenElements", new[] { file }, OpenAs.Default, true);

			Assert.Equal(Code, m_Window.Project.GetElementList().OfType<CodeTask>().Single().SubmitString);
			// Compared by display name, not by reference.
			Assert.Contains(m_Window.Field<MRU>("programFileMru").FileList.Cast<DNADecoder>(), d => d.DisplayName == file.DisplayName);
		}

		[Fact]
		public void OpenReportAddsTheChosenReportFile()
		{
			m_Window.Click("tsiFileOpenReport");
			Assert.Equal(new[] { "Open" }, m_Window.ClosedDialogs);

			DNADecoder file = FileWith("sales.srx", "<Report/>");
			m_Window.Call("OpenElements", new[] { file }, OpenAs.Default, true);

			ReportBuilderElement report = m_Window.Project.GetElementList().OfType<ReportBuilderElement>().Single();
			Assert.Equal(file.GetProperty(DNADecoder.eProperties.FULLNAME_PC), report.LocalFilePath);
			Assert.NotNull(m_Window.Call("FindElementView", report));
		}

		[Fact]
		public void OpenStoredProcessLooksInTheMetadataFolders()
		{
			Assert.Equal(new[] { "GARRETRAFoldersFilespace" }, FilespacesOffered("tsiFileOpenStoredProcess"));
			Assert.Equal(new[] { "Open Stored Process" }, m_Window.ClosedDialogs);
			Assert.Single(m_Window.Project.GetElementList());
			string said = null;
			Answer(DialogResult.Cancel, f => { said = string.Join("|", MainWindow.All<Label>(f).Select(l => l.Text)); return DialogResult.Cancel; });
			m_Window.Click("tsiFileOpenStoredProcess");
			Assert.Contains("No metadata profile is connected", said);

			// With a profile, the stored process made by File>New is saved in the folder chosen and opens with its code.
			string name = "sp" + Guid.NewGuid().ToString("N");
			// The GUID in the name keeps runs apart in the shared repository folder.
			string shared = Path.Combine(GARRETRAInterop.MetadataServer.RepositoryFolder, "Shared Data", name + ".GARRETRA_IE_STORED_PROCESS");
			m_Window.ConnectProfile(true);
			try
			{
				Answer(DialogResult.OK, f =>
				{
					MainWindow.All<TextBox>(f).First().Text = name;
					// Saved in My Folder; that file is deleted in finally.
					MainWindow.All<ComboBox>(f).First().SelectedItem = "/My Folder";
					MainWindow.All<TextBox>(f).Single(b => b.Multiline).Text = Code;
					return MainWindow.Press(f, "Save");
				});
				m_Window.Click("tsiFileNewStoredProcess");
				// A new project, so the stored process opened next is the only one in it.
				m_Window.NewProject();
				Answer(DialogResult.OK, f => { MainWindow.All<TextBox>(f).First().Text = "/My Folder/" + name; return MainWindow.Press(f, "OK"); });
				m_Window.Click("tsiFileOpenStoredProcess");
				StoredProcess opened = m_Window.Project.GetElementList().OfType<StoredProcess>().Single();
				Assert.Equal(Code, opened.GetCode());
				string shown = null;
				Answer(DialogResult.Cancel, f => { shown = MainWindow.All<TextBox>(f).Single(b => b.Multiline).Text; return DialogResult.Cancel; });
				m_Window.Call("ModifyElement", opened);
				Assert.Equal(Code, shown);

				// The dialog reopens in My Folder: Up goes to the top folders, and the one of Shared Data keeps its folder:
				// saved, it changes there.
				File.WriteAllText(shared, "<StoredProcess server='Local'>run;</StoredProcess>");
				m_Window.NewProject();
				string[] top = null;
				Answer(DialogResult.OK, f =>
				{
					// The dialog starts in My Folder; Up lists the top folders.
					MainWindow.Press(f, "Up");
					top = MainWindow.All<ListView>(f).Single().Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
					MainWindow.All<TextBox>(f).First().Text = "/Shared Data/" + name;
					return MainWindow.Press(f, "OK");
				});
				m_Window.Click("tsiFileOpenStoredProcess");
				Assert.Contains("Shared Data", top);
				string location = null;
				Answer(DialogResult.OK, f =>
				{
					location = MainWindow.All<ComboBox>(f).First().Text;
					MainWindow.All<TextBox>(f).Single(b => b.Multiline).Text = Code;
					return MainWindow.Press(f, "Save");
				});
				m_Window.Call("ModifyElement", m_Window.Project.GetElementList().OfType<StoredProcess>().Single());
				Assert.Equal("/Shared Data", location);
				Assert.Contains(Code, File.ReadAllText(shared));

				// Saved under another name, it is renamed there, not copied.
				Answer(DialogResult.OK, f => { MainWindow.All<TextBox>(f).First().Text = name + "b"; return MainWindow.Press(f, "Save"); });
				m_Window.Call("ModifyElement", m_Window.Project.GetElementList().OfType<StoredProcess>().Single());
				// A rename leaves no file under the old name.
				Assert.False(File.Exists(shared));
				Assert.Contains(Code, File.ReadAllText(shared.Replace(name, name + "b")));
			}
			finally
			{
				// Every file this test may have made is deleted, and the profile disconnected,
				// even on failure, so later tests see no profile.
				File.Delete(shared.Replace(name, name + "b"));
				File.Delete(Path.Combine(GARRETRAInterop.MetadataServer.RepositoryFolder, "My Folder", name + ".GARRETRA_IE_STORED_PROCESS"));
				File.Delete(shared);
				m_Window.ConnectProfile(false);
			}
		}

		[Fact]
		public void OpeningFromExchangeOrOleDbSaysTheirProviderIsNotInstalled()
		{
			Answer(DialogResult.OK);
			foreach (string item in new[] { "tsiFileOpenExchange", "tsiFileOpenOledb" })
				m_Window.Click(item);

			// One message per item.
			Assert.Equal(2, m_Messages.Count(m => m.Contains("needs a data provider that is not installed")));
			Assert.Single(m_Window.Project.GetElementList());
		}

		[Fact]
		public void OpenFromOdbcBringsTheTableIntoWorkOrSaysWhyTheSourceFails()
		{
			// The database lives in the test folder, so Dispose removes it.
			string source = "Driver=SQLite3;Database=" + Path.Combine(m_Folder, "people.db");
			using (OdbcConnection connection = new OdbcConnection(source))
			{
				connection.Open();
				foreach (string sql in new[] { "CREATE TABLE people (name TEXT, age INTEGER)", "INSERT INTO people VALUES ('Ann', 30), ('Bob', 40)" })
					new OdbcCommand(sql, connection).ExecuteNonQuery();
			}
			// The failing table comes first. The only message is then its error, and only the
			// second run adds a data element.
			foreach (string table in new[] { "nosuch", "people" })
			{
				Answer(DialogResult.OK, f =>
				{
					MainWindow.All<TextBox>(f).First().Text = source;
					MainWindow.All<TextBox>(f).Last().Text = table;
					return MainWindow.Press(f, "OK");
				});
				m_Window.Click("tsiFileOpenOdbc");
			}

			Assert.Contains("no such table: nosuch", m_Messages.Single());
			Data data = m_Window.Project.GetElementList().OfType<Data>().Single();
			Assert.Equal("WORK.people", data.Label);
			// Rows come out as CSV, the header first.
			Assert.Equal(new[] { "name,age", "Ann,30", "Bob,40" }, File.ReadAllLines(data.FileName));
			Assert.NotNull(m_Window.Call("FindElementView", data));
		}

		[Fact]
		public void OpenInformationMapLooksInTheMetadataFolders()
		{
			Assert.Equal(new[] { "GARRETRAFoldersFilespace" }, FilespacesOffered("tsiFileOpenInformationMap"));
			Assert.Single(m_Window.Project.GetElementList());

			// With a profile, a relational map of a folder is listed and opened.
			string name = "map" + Guid.NewGuid().ToString("N");
			string file = Path.Combine(GARRETRAInterop.MetadataServer.RepositoryFolder, "Shared Data", name + ".InformationMap");
			m_Window.ConnectProfile(true);
			try
			{
				File.WriteAllText(file, "Relational");
				Answer(DialogResult.OK, f => MainWindow.Choose(f, "Shared Data", name));
				// The map's import task is an add-in, not installed here (the program's exception handler says so).
				Assert.Throws<GARRETRA.Shared.AddIns.AddInException>(() => m_Window.Click("tsiFileOpenInformationMap"));
				Assert.Equal(name, m_Window.Project.GetElementList().OfType<InformationMap>().Single().Label);
			}
			finally
			{
				File.Delete(file);
				m_Window.ConnectProfile(false);
			}
		}

		[Fact]
		public void OpenOtherAddsTheChosenFile()
		{
			m_Window.Click("tsiFileOpenOther");
			Assert.Equal(new[] { "File" }, m_Window.ClosedDialogs);

			Answer(DialogResult.OK, f => MainWindow.Press(f, "OK"));
			m_Window.Call("OpenElements", new[] { FileWith("notes.txt", "hello") }, FODFilters.AllOpenAsValues[0], true);

			Assert.Equal("notes", m_Window.Project.GetElementList().OfType<Data>().Single().Member);
		}

		[Fact]
		public void RecentProjectsAndProgramsReopenTheirFiles()
		{
			DNADecoder project = SavedProject();
			DNADecoder program = FileWith("recent." + CodeTask.ProgramExtension, Code);
			m_Window.Field<MRU>("projectMru").Add(project);
			m_Window.Field<MRU>("programFileMru").Add(program);
			// Every question, such as saving the current project before another opens, is answered
			// No.
			m_Window.AnswerDialog = f => DialogResult.No;

			ToolStripMenuItem projects = m_Window.Field<ToolStripMenuItem>("tsiFileRecentProjects");
			// The recent items are built when the drop-down opens. Calling the handler fills them
			// without showing the menu.
			m_Window.Call("tsiFileRecentProjects_DropDownOpening", projects, EventArgs.Empty);
			projects.DropDownItems[0].PerformClick();
			Assert.Equal("saved", m_Window.Project.Label);

			ToolStripMenuItem programs = m_Window.Field<ToolStripMenuItem>("tsiFileRecentPrograms");
			m_Window.Call("tsiFileRecentPrograms_DropDownOpening", programs, EventArgs.Empty);
			programs.DropDownItems[0].PerformClick();
			Assert.Equal(Code, m_Window.Project.GetElementList().OfType<CodeTask>().Single().SubmitString);
		}

		#endregion

		#region Close, save, import, export

		[Fact]
		public void CloseProjectAsksToSaveTheChangesThenClosesIt()
		{
			CodeTask program = NewProgram();
			// The editor is taken before SavedProject adds a note, because Editor follows the
			// focus and the new note may take it.
			Control editor = Editor;
			// A server name that Project Maintenance replaces; the saved file must not keep it.
			program.Server = "Old";
			DNADecoder file = SavedProject();

			// A line typed into the saved project's program: Cancel keeps the project open.
			editor.Text += "\nrun;";
			Answer(DialogResult.Cancel);
			m_Window.Click("tsiFileCloseProject");
			Assert.NotNull(m_Window.Project);

			// Saved again, then the program's server replaced in Project Maintenance: No closes it.
			m_Window.Project.Save();
			// Maintenance's own dialog gets OK; message boxes get No.
			Answer(DialogResult.No, f => DialogResult.OK);
			m_Window.Click("tsiToolsProjectMaintenance");
			m_Window.Click("tsiFileCloseProject");

			// Two questions: the one cancelled and the one answered No.
			Assert.Equal(2, m_Messages.Count);
			Assert.Null(m_Window.Project);

			// Reopened, its program shown, and changed in Project Maintenance: Yes saves it, then closes it with its views.
			m_Window.Call("OpenExistingProject", file);
			program = m_Window.Project.GetElementList().OfType<CodeTask>().Single();
			m_Window.Call("OpenElementView", program);
			// Kept so the test can check that closing disposes the view.
			ContentViewPanel view = MainForm.AllContentPanels.SelectMany(p => p.VisiblePanels).Single(v => v.Element == program);
			Answer(DialogResult.Yes, f => DialogResult.OK);
			m_Window.Click("tsiToolsProjectMaintenance");
			m_Window.Click("tsiFileCloseProject");

			Assert.Null(m_Window.Project);
			Assert.True(view.IsDisposed);
			Assert.DoesNotContain("\"Old\"", File.ReadAllText(file.GetProperty(DNADecoder.eProperties.FULLNAME_PC)));
		}

		[Fact]
		public void SaveProjectAsksForAFileFirstThenWritesToIt()
		{
			m_Window.Click("tsiFileSaveProject");
			Assert.Equal(new[] { "Save As" }, m_Window.ClosedDialogs);

			DNADecoder file = SavedProject();
			Assert.Equal("saved", MainWindow.All<TreeView>(m_Window.Field<Control>("prjTreeView")).Single().Nodes[0].Text);
			m_Window.Click("tsiFileNewProgram");
			m_Window.Click("tsiFileSaveProject");

			Assert.False(m_Window.Project.IsDirty);
			Assert.Contains("CodeTask", File.ReadAllText(file.GetProperty(DNADecoder.eProperties.FULLNAME_PC)));
			m_Window.Click("tsiFileSaveProjectAs");
			Assert.Equal(new[] { "Save As", "Save As" }, m_Window.ClosedDialogs);
		}

		[Fact]
		public void SaveWritesTheProgramToItsFileAndSaveAsAsksForAnother()
		{
			DNADecoder file = FileWith("edit." + CodeTask.ProgramExtension, "run;");
			m_Window.Call("OpenElements", new[] { file }, OpenAs.Default, true);
			CodeTask program = m_Window.Project.GetElementList().OfType<CodeTask>().Single();
			ContentViewPanel view = (ContentViewPanel)m_Window.Call("FindElementView", program);
			MainWindow.All<EnhancedEditorControl>(view).First().Text = Code;
			m_Window.Call("SelectElement", program);
			// A trailing "*" on the tab marks unsaved changes.
			Assert.EndsWith("*", view.Parent.Text);

			m_Window.ClickMenu("tsiFileSave");
			Assert.Equal(Code, File.ReadAllText(file.GetProperty(DNADecoder.eProperties.FULLNAME_PC)));
			Assert.False(view.Parent.Text.EndsWith("*"), "The saved program's tab still says it is changed.");
			m_Window.ClickMenu("tsiFileSaveAs");
			Assert.Equal(new[] { "Save As" }, m_Window.ClosedDialogs);
		}

		[Fact]
		public void ImportDataShowsTheOpenDialogAndImportsTheChosenFile()
		{
			DNADecoder file = FileWith("people.csv", "Name,Age\nAnn,30\n");
			Answer(DialogResult.OK, f =>
			{
				if (f is FileOpenDialog)
				{
					((FileOpenDialog)f).SelectedDNADecoders.Add(file);
					return DialogResult.OK;
				}
				// A dialog whose last combo box has nothing chosen is cancelled. Then no import
				// task is made, and the Single below fails.
				if (MainWindow.All<ComboBox>(f).Last().SelectedItem == null)
					return DialogResult.Cancel;
				MainWindow.All<TextBox>(f).Single().Text = "FILEJOBS_IMPORT";
				return MainWindow.Press(f, "Run");
			});
			// From a server not yet connected: the dialog offers the session's WORK, its default.
			((Server)new Broker().Root.Servers[Server.DefaultServerName]).Disconnect();
			m_Window.Click("tsiFileImportData");

			ImportTask import = m_Window.Project.GetElementList().OfType<ImportTask>().Single();
			Assert.Equal("WORK", import.OutputLibrary);
			Library library = (Library)((Server)new Broker().Root.Servers[import.Server]).Libraries[import.OutputLibrary];
			string imported = Path.Combine(library.Path, "FILEJOBS_IMPORT" + Library.DataSetExtension);
			// The import runs in the background. The test pumps messages until the file appears,
			// and fails if it never does.
			Assert.True(m_Window.PumpUntil(() => File.Exists(imported)));
			// The data set is written in the library folder, not the test folder, so it is deleted
			// here.
			File.Delete(imported);
			Assert.Single(import.OutputDataList);
		}

		[Fact]
		public void ExportAsksForTheFileAndExportAsStepAddsAnExportStep()
		{
			CodeTask program = NewProgram();
			m_Window.ClickMenu("tsiFileExportExport");
			Assert.Equal(new[] { "Export" }, m_Window.ClosedDialogs);

			string target = Path.Combine(m_Folder, "exported.txt");
			Answer(DialogResult.OK, f =>
			{
				MainWindow.All<TextBox>(f).First(b => b.Enabled).Text = target;
				return MainWindow.Press(f, "OK");
			});
			m_Window.ClickMenu("tsiFileExportExportAsStep");

			ExportTask step = m_Window.Project.GetElementList().OfType<ExportTask>().Single();
			Assert.Equal(target, step.DestinationPath);
			Assert.True(m_Window.PumpUntil(() => File.Exists(target)));
		}

		[Fact]
		public void ExportAllCodeWritesTheCodeOfEveryProgramToOneFile()
		{
			NewProgram();
			// Different code in the second program shows that both are written.
			NewProgram().SubmitString = "proc print; run;";
			string target = Path.Combine(m_Folder, "all.garretra");
			m_Window.AnswerDialog = f =>
			{
				MainWindow.All<TextBox>(f).Single().Text = target;
				// OK is returned without pressing a button; only the path is filled.
				return DialogResult.OK;
			};
			m_Window.ClickMenu("tsiFileExportExportAllCodeInProject");

			string code = File.ReadAllText(target);
			Assert.Contains(Code, code);
			Assert.Contains("proc print; run;", code);
		}

		#endregion

		#region Send, publish, print, properties, exit

		[Fact]
		public void EMailItemsAreHiddenWithoutAMailClientButAMailStepCanBeSetUp()
		{
			NewProgram();
			Answer(DialogResult.OK, f =>
			{
				MainWindow.All<TextBox>(f).First().Text = "ann@example.com";
				MainWindow.All<CheckBox>(f).Single().Checked = false;
				return MainWindow.Press(f, "OK");
			});
			m_Window.ClickMenu("tsiFileSendToEmailAsStep");

			Assert.False(m_Window.Field<ToolStripItem>("tsiFileSendToEmail").Available);
			Assert.False(m_Window.Field<ToolStripItem>("tsiFileSendToSendProjectAsEmail").Available);
			Assert.Equal("ann@example.com", m_Window.Project.GetElementList().OfType<SendToTask>().Single().To);
		}

		[Fact]
		public void SendToOfficeIsHiddenWithoutOfficeAndTheSystemViewerSaysWhyItCannotOpen()
		{
			NewProgram();
			Answer(DialogResult.OK);
			m_Window.ClickMenu("tsiFileSendToSystemViewer");

			foreach (string item in new[] { "tsiFileSendToWord", "tsiFileSendToExcel", "tsiFileSendToPowerPoint", "tsiFileSendToJmp" })
				Assert.False(m_Window.Field<ToolStripItem>(item).Available, item);
			// The message comes after the command returns, so the test pumps until it arrives.
			Assert.True(m_Window.PumpUntil(() => m_Messages.Count > 0));
			Assert.NotEmpty(m_Messages[0]);
		}

		[Fact]
		public void PublishAddsAndRunsAPublishStepForTheActiveDataOrProgram()
		{
			// Publish acts on the selected element, so the data is selected first.
			m_Window.Call("SelectElement", m_Window.Call("AddExistingData", FileWith("cities.csv", "City,Count\nOslo,1\n"), true));
			Answer(DialogResult.OK, f => MainWindow.Press(f, "OK"));
			m_Window.ClickMenu("tsiFilePublish");
			CodeTask program = NewProgram();
			m_Window.ClickMenu("tsiFilePublish");

			PublishAction[] steps = m_Window.Project.GetElementList().OfType<PublishAction>().ToArray();
			// The last step is the one made for the program.
			Assert.Equal(program.Label, steps.Last().thePublisher.PackageToPublish.Items.Single().Label);
			foreach (PublishAction step in steps)
			{
				Assert.True(m_Window.PumpUntil(() => m_Window.Project.GetLog(step) != null));
				Assert.Contains("Publishing \"" + step.Label + "\" through the server Local.", ((Log)m_Window.Project.GetLog(step)).Text);
			}
			// A step's Code tab shows its code, read-only.
			m_Window.Call("OpenElementView", steps[0]);
			TabControl tabs = MainWindow.All<TabControl>(m_Window.Form).First(t => t.TabPages.Cast<TabPage>().Any(p => p.Text == "Code"));
			tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(p => p.Text == "Code");
			m_Window.Pump();
			GARRETRA.EG.ProjectElementViews.EnhancedEditorView code = MainWindow.All<GARRETRA.EG.ProjectElementViews.EnhancedEditorView>(tabs.SelectedTab).Single();
			Assert.Equal(steps[0].SubmitString, code.EditorText);
			Assert.True(code.ReadOnly);
			// ...and follows the step's code when the step changes (as a modified task tells its views).
			steps[0].thePublisher.Title = "Changed";
			// Raised by hand, as a modified task does, so the view reloads the changed code.
			steps[0].OnUpdateView(EventArgs.Empty);
			Assert.Equal(steps[0].SubmitString, code.EditorText);
		}

		[Fact]
		public void PrintCommandsSayThereIsNoPrinter()
		{
			NewProgram();
			Control editor = Editor;
			Answer(DialogResult.OK);
			foreach (string item in new[] { "tsiFilePageSetup", "tsiFilePrintPreview", "tsiFilePrint" })
			{
				// The focus goes back to the editor before each item, because the message box of
				// the previous one takes it.
				editor.Focus();
				m_Window.ClickMenu(item);
			}
			Assert.Equal(new[] { "No printers are installed.", "No printers are installed.", "No printers are installed." }, m_Messages);
		}

		[Fact]
		public void ProjectPropertiesListsTheNameAndItems()
		{
			m_Window.Click("tsiFileNewNote");
			// The properties show in a LargeMessageForm, not a message box, so its text is taken
			// here.
			Answer(DialogResult.OK, f => { m_Messages.Add(((LargeMessageForm)f).Message); return DialogResult.OK; });
			m_Window.ClickMenu("tsiFileProjectProperties");

			string properties = Assert.Single(m_Messages);
			Assert.Contains("Name: " + m_Window.Project.Label, properties);
			// Two items: the flow and the note.
			Assert.Contains("Items: 2", properties);
		}

		[Fact]
		public void ExitClosesTheMainWindow()
		{
			List<CloseReason> closing = new List<CloseReason>();
			// Cancelling every closing keeps the shared window alive for the later tests of the
			// collection. Each closing is recorded, so the test can check that Exit raised one.
			FormClosingEventHandler keepOpen = (s, e) => { closing.Add(e.CloseReason); e.Cancel = true; };
			// With a change, Exit asks as Close Project does: Cancel keeps the project (and the window) open.
			m_Window.Click("tsiFileNewNote");
			Answer(DialogResult.Cancel);
			m_Window.Form.FormClosing += keepOpen;
			try
			{
				m_Window.ClickMenu("tsiFileExit");
			}
			finally
			{
				// Removed even when Exit throws; left in place, it would keep the window from ever
				// closing.
				m_Window.Form.FormClosing -= keepOpen;
			}
			Assert.Equal(CloseReason.UserClosing, Assert.Single(closing));
			Assert.Single(m_Messages);
			Assert.NotNull(m_Window.Project);
		}

		#endregion

		#region Drag and drop

		/// <summary>Drops the data on the control at the screen point, as the mouse does.</summary>
		private static void Drop(Control target, object data, System.Drawing.Point at)
		{
			// OnDragDrop is protected. Calling it by reflection runs the drop handlers without a
			// real mouse drag. Data that is not already a DataObject is wrapped in one.
			typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target,
				new object[] { new DragEventArgs(data as DataObject ?? new DataObject(data), 0, at.X, at.Y, DragDropEffects.Copy, DragDropEffects.Copy) });
		}

		/// <summary>A data set of the MYDATA library of the server (its file is deleted by the caller).</summary>
		private LibraryMember ServerData(string name)
		{
			Library library = (Library)((Server)new Broker().Root.Servers["Local"]).Libraries["MYDATA"];
			File.WriteAllText(Path.Combine(library.Path, name + Library.DataSetExtension), "City,Count\nOslo,1\n");
			// The library lists the file just written as a member of that name.
			return library.Children.Cast<LibraryMember>().Single(m => m.Name == name);
		}

		[Fact]
		public void ServerDataAndFilesDroppedOnTheProjectAreAdded()
		{
			LibraryMember member = ServerData("DROPPED");
			Answer(DialogResult.OK, f => MainWindow.Press(f, "OK"));
			try
			{
				Drop(m_Window.Field<ProcessFlowView>("pcsFlowView").ProcessView, new DNADecoder(member.DNA), System.Drawing.Point.Empty);
				// A file is given to the project directly, with no drag.
				m_Window.Project.DropObject(FileWith("notes.txt", "hello"), null);
			}
			finally
			{
				File.Delete(Path.Combine(((Library)member.Parent).Path, "DROPPED.csv"));
			}
			// Added in the order dropped.
			Assert.Equal(new[] { "DROPPED", "notes" }, m_Window.Project.GetElementList().OfType<Data>().Select(d => d.Member));
		}

		[Fact]
		public void ATaskDroppedOnDataIsLaunchedOnThatData()
		{
			Element data = (Element)m_Window.Call("AddExistingData", FileWith("cities.csv", "City,Count\nOslo,1\n"), true);
			string task = TaskDragDropUtils.CreateDragDropXML(m_Window.Field<Guid>("dataFilterSortGuid"), false, null);

			Answer(DialogResult.OK, f => MainWindow.Press(f, "Save"));
			TreeView tree = m_Window.Field<ProjectTreeView>("prjTreeView").Tree;
			TreeNode node = tree.Nodes.Find(data.ID, true).Single();
			// Drag coordinates are screen coordinates, so the node's point is converted. The
			// 2-pixel offset puts it inside the node rather than on its edge.
			Drop(tree, new DataObject(TaskListView.DragFormat, task), tree.PointToScreen(node.Bounds.Location + new System.Drawing.Size(2, 2)));

			Assert.Same(data, m_Window.Project.GetElementList().OfType<SimpleQuery>().Single().InputData.Single());
		}

		[Fact]
		public void FilesDroppedOnTheFlowAreAddedAndAProjectFileIsOpened()
		{
			DNADecoder project = SavedProject();
			MethodInfo drop = typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic);
			ProcessFlowCanvas canvas = m_Window.Field<ProcessFlowView>("pcsFlowView").ProcessView;
			Answer(DialogResult.No, f => MainWindow.Press(f, "OK"));
			foreach (DNADecoder file in new[] { FileWith("people.csv", "Name,Age\nAnn,30\n"), project })
			{
				DataObject dropped = new DataObject(DataFormats.FileDrop, new[] { file.GetProperty(DNADecoder.eProperties.FULLNAME_PC) });
				drop.Invoke(canvas, new object[] { new DragEventArgs(dropped, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
				// Dropping the project file replaces the current project. The data is therefore
				// checked only after the CSV drop.
				if (file != project)
					Assert.Equal("people", m_Window.Project.GetElementList().OfType<Data>().Single().Member);
			}
			Assert.Equal("saved", m_Window.Project.Label);
		}

		[Fact]
		public void ADataSetDroppedOnAnotherLibraryIsCopiedThere()
		{
			LibraryMember member = ServerData("COPIED");
			try
			{
				((Library)member.Parent).Assign();
				Library work = (Library)member.Server.Libraries["WORK"];
				IDatasetCopy copy = new Broker().DatasetCopy;
				copy.SourceDNA = member.DNA;
				copy.DestDNA = work.DNA;
				copy.Copy();

				// The copy completes later, so the test pumps until WORK lists the member.
				Assert.True(m_Window.PumpUntil(() => work.Members.Contains("COPIED")));
			}
			finally
			{
				File.Delete(Path.Combine(((Library)member.Parent).Path, "COPIED.csv"));
				// Yes answers any question raised by disconnecting.
				Answer(DialogResult.Yes);
				member.Server.Disconnect();
			}
		}

		#endregion
	}
}
