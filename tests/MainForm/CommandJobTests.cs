/*
 * Tests drive the main window the way a user would, through its menu items, tool bars and context
 * menus, using the MainWindow shared by the Main window collection. ClickMenu and Click fire items
 * named by their fields, Call and Field reach private handlers and controls, Pump lets the message
 * loop run, and AnswerDialog scripts each modal dialog. The constructor starts a new project and a
 * temporary folder for every test. Dispose clears the dialog answer, deletes the folder and undoes
 * what OpenCube set up. Helpers open a program editor, a small CSV table or an OLAP cube and give
 * it the focus, since the commands act on the focused view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElementViews;
using Broker = GARRETRA.EG.SDS.Model.Broker;
using Server = GARRETRA.EG.SDS.Model.Server;
using GARRETRA.EnhancedEditor;
using GARRETRA.Shared;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.MainWindowJobs
{
	/// <summary>
	/// The jobs of the Edit, View, Tasks (with OLAP) and Program menus, each run through the main window.
	/// </summary>
	[Collection("Main window")]
	public class CommandJobTests : IDisposable
	{
		private const string Code = "data a;\nx = 1;\nrun;";
		private readonly MainWindow m_Window;
		private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Set only by OpenCube; Dispose uses it to delete the data file and its Shared Data entry
		/// and to drop the profile connection.
		/// </summary>
		private string m_Cube;

		public CommandJobTests(MainWindow window)
		{
			m_Window = window;
			m_Window.NewProject();
			Directory.CreateDirectory(m_Folder);
		}

		public void Dispose()
		{
			m_Window.AnswerDialog = null;
			Directory.Delete(m_Folder, true);
			if (m_Cube != null)
			{
				File.Delete(m_Cube);
				File.Delete(Path.Combine(GARRETRAInterop.MetadataServer.RepositoryFolder, "Shared Data", Path.GetFileNameWithoutExtension(m_Cube) + ".GARRETRA_DS_CUBE"));
				m_Window.ConnectProfile(false);
			}
		}

		private Control FocusedView
		{
			// Reads the focused control through the window's private property getter.
			get { return (Control)m_Window.Call("get_ControlWithFocus"); }
		}

		/// <summary>File>New>Program, the code typed into its editor (which has the focus).</summary>
		private EnhancedEditorControl NewProgram(string code)
		{
			m_Window.Click("tsiFileNewProgram");
			// New Program leaves its view focused, so the first editor under the focused control
			// is the new one.
			EnhancedEditorControl editor = MainWindow.All<EnhancedEditorControl>(FocusedView).First();
			editor.Text = code;
			// Focus returns to the editor so that Edit and Program commands act on it.
			editor.Focus();
			return editor;
		}

		private CodeTask Program
		{
			get { return m_Window.Project.GetElementList().OfType<CodeTask>().Last(); }
		}

		/// <summary>Opens a small table as File>Open>Data does, and focuses its view.</summary>
		private DataView OpenData()
		{
			string path = Path.Combine(m_Folder, "cities.csv");
			File.WriteAllText(path, "City,Count\nOslo,1\nRome,2\n");
			Element data = (Element)m_Window.Call("AddExistingData", new DNADecoder(path), true);
			// Pump lets the view for the new element appear before it is looked up by its Element.
			m_Window.Pump();
			DataView view = MainWindow.All<DataView>(m_Window.Form).Single(v => v.Element == data);
			view.Focus();
			return view;
		}

		/// <summary>A cube over a data set of MYDATA kept in Shared Data, opened with File>Open>OLAP Cube; its view has the focus.</summary>
		private MDDBView OpenCube()
		{
			string name = "c" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// The cube's data is a CSV with a random name in the MYDATA library folder of the
			// Local server, so separate runs never share a file.
			m_Cube = Path.Combine(((GARRETRA.EG.SDS.Model.Library)((Server)new Broker().Root.Servers["Local"]).Libraries["MYDATA"]).Path, name + ".csv");
			File.WriteAllText(m_Cube, "Region,Product,Sales\nNorth,Pens,100\nSouth,Pens,80\nNorth,Ink,20\nEast,Ink,150\n");
			m_Window.ConnectProfile(true);
			// The Shared Data entry names the data set as Local:MYDATA.<name>; the Open dialog is
			// answered by choosing that entry.
			File.WriteAllText(Path.Combine(GARRETRAInterop.MetadataServer.RepositoryFolder, "Shared Data", name + ".GARRETRA_DS_CUBE"), "Local:MYDATA." + name);
			m_Window.AnswerDialog = f => MainWindow.Choose(f, "Shared Data", name);
			m_Window.Click("tsiFileOpenOlapCube");
			// The answer is cleared right after the click, so later dialogs are not given this
			// choice.
			m_Window.AnswerDialog = null;
			MDDBView view = MainWindow.All<MDDBView>(m_Window.Form).Single();
			view.Focus();
			return view;
		}

		/// <summary>
		/// Answers the next dialogs: fills the open text boxes of each with the next texts (null skips one),
		/// then presses its button of that text (a message box without it gets that answer).
		/// </summary>
		private void Answer(string button, params string[] texts)
		{
			Queue<string> queue = new Queue<string>(texts);
			m_Window.AnswerDialog = f =>
			{
				// Texts go into enabled, editable boxes in the order All returns them; a null
				// keeps a box's text but still uses up a place in the queue.
				foreach (TextBox box in MainWindow.All<TextBox>(f).Where(b => b.Enabled && !b.ReadOnly && queue.Count > 0))
					box.Text = queue.Dequeue() ?? box.Text;
				// Ampersands are removed so that a mnemonic text such as "&Run" matches "Run".
				Button press = MainWindow.All<Button>(f).FirstOrDefault(b => b.Text.Replace("&", "") == button);
				if (press == null)
					return (DialogResult)Enum.Parse(typeof(DialogResult), button);
				press.PerformClick();
				// A button that leaves DialogResult at None counts as a cancel.
				return f.DialogResult == DialogResult.None ? DialogResult.Cancel : f.DialogResult;
			};
		}

		/// <summary>Raises the key presses of the keys in the editor (the editor's own typing is not run).</summary>
		private static void Press(EnhancedEditorControl editor, string keys)
		{
			foreach (char key in keys)
				typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, new object[] { new KeyPressEventArgs(key) });
		}

		#region Edit

		[Fact]
		public void UndoAndRedoTheLastTyping()
		{
			EnhancedEditorControl editor = NewProgram("one");
			editor.SelectionStart = editor.TextLength;
			// Two separate insertions make two undo steps: Undo takes off "two", then the newline,
			// and two Redos put both back into the program's code.
			editor.SelectedText = "\n";
			editor.SelectedText = "two";

			m_Window.ClickMenu("tsiEditUndo");
			Assert.Equal("one\n", editor.Text);
			m_Window.ClickMenu("tsiEditUndo");
			Assert.Equal("one", editor.Text);
			m_Window.ClickMenu("tsiEditRedo");
			m_Window.ClickMenu("tsiEditRedo");
			Assert.Equal("one\ntwo", Program.SubmitString);
		}

		[Fact]
		public void SelectAllCopyDeletePasteAndCut()
		{
			EnhancedEditorControl editor = NewProgram(Code + "\n");

			m_Window.ClickMenu("tsiEditSelectAll");
			m_Window.ClickMenu("tsiEditCopy");
			m_Window.ClickMenu("tsiEditDelete");
			// Delete on a full selection also empties the program's submitted code, while the copy
			// stays on the clipboard for Paste.
			Assert.Equal(string.Empty, Program.SubmitString);
			m_Window.ClickMenu("tsiEditPaste");
			// CRLF is turned into LF before comparing with the code typed.
			Assert.Equal(Code + "\n", editor.Text.Replace("\r\n", "\n"));
			m_Window.ClickMenu("tsiEditSelectAll");
			m_Window.ClickMenu("tsiEditCut");
			Assert.Equal(string.Empty, editor.Text);
		}

		[Fact]
		public void FormatCodeIndentsTheStatementsOfEachStep()
		{
			NewProgram("data a;\n  x = 1;\nrun;\n");

			// Format Code turns the two-space indent of the statement inside the DATA step into a
			// tab and leaves the step lines alone.
			m_Window.ClickMenu("tsiEditFormatCode");

			Assert.Equal("data a;\n\tx = 1;\nrun;\n", Program.SubmitString);
		}

		[Fact]
		public void ExportAsHtmlIsNotOnTheEditMenu()
		{
			// Its handler does nothing, and the program never puts the item on the menu (Ctrl+I is Format Code).
			ToolStripItem item = m_Window.Field<ToolStripItem>("tsiEditExportAsHtml");
			Assert.Null(item.Owner);
			Assert.Contains(m_Window.Field<ToolStripItem>("tsiEditFormatCode"), m_Window.Field<ToolStripMenuItem>("tsbEdit").DropDownItems.Cast<ToolStripItem>());
		}

		[Fact]
		public void CollapseAllShowsTheFirstLineOfEachStepAndExpandAllTheRest()
		{
			EnhancedEditorControl editor = NewProgram(Code);

			m_Window.ClickMenu("tsiEditCollapseAll");
			// Collapsed, the editor shows only "data a; ..." and is read-only; Expand All restores
			// the exact text and editing.
			Assert.Equal("data a; ...", editor.Text);
			Assert.True(editor.ReadOnly);
			m_Window.ClickMenu("tsiEditExpandAll");
			Assert.Equal(Code, editor.Text);
			Assert.False(editor.ReadOnly);
		}

		[Fact]
		public void ReplaceAsksTheTextsAndReplacesEveryOccurrence()
		{
			NewProgram("data a;\nx = 1; y = x;\nrun;");
			Answer("OK", "x", "z");

			m_Window.ClickMenu("tsiEditReplace");

			Assert.Equal("data a;\nz = 1; y = z;\nrun;", Program.SubmitString.Replace("\r\n", "\n"));
			// Every dialog answered is recorded in ClosedDialogs, and Replace appears there three
			// times for this text.
			Assert.Equal(new[] { "Replace", "Replace", "Replace" }, m_Window.ClosedDialogs);
		}

		[Fact]
		public void ProtectDataTurnsTheProtectionOffAndOn()
		{
			DataView view = OpenData();

			// Protect Data toggles: the first click makes the grid editable.
			m_Window.ClickMenu("tsiEditProtectData");
			Assert.True(view.Editable);
			Assert.False(view.Grid.ReadOnly);
			// A cell still being edited (its row not left) is written when the protection goes back on.
			view.Grid.CurrentCell = view.Grid[1, 0];
			view.Grid.BeginEdit(true);
			view.Grid.EditingControl.Text = "35";
			m_Window.ClickMenu("tsiEditProtectData");
			Assert.False(view.Editable);
			Assert.Equal("Oslo,35", File.ReadAllLines(Path.Combine(m_Folder, "cities.csv"))[1]);
		}

		[Fact]
		public void InsertAsksToUnprotectAndAddsARowAboveTheCurrentOneAppendAtTheEnd()
		{
			DataView view = OpenData();
			// The current row is Rome, row 1; the Yes answer unprotects the data when Insert asks.
			view.Grid.CurrentCell = view.Grid[0, 1];
			Answer("Yes");

			m_Window.ClickMenu("tsiEditRowsInsert");
			view.Grid.Focus(); // the user clicks back into the grid after answering
			m_Window.ClickMenu("tsiEditRowsAppend");

			Assert.True(view.Editable);
			// Insert puts a blank row above Rome and Append puts one at the end, giving Oslo,
			// blank, Rome, blank; the info label counts four rows.
			Assert.Equal(new object[] { "Oslo", DBNull.Value, "Rome", DBNull.Value }, view.Table.Rows.Cast<System.Data.DataRow>().Select(r => r[0]));
			Assert.StartsWith("2 column(s), 4 row(s)", MainWindow.All<Label>(view).Single().Text);
			// Rome's cell being edited keeps its value in its own row when a row is inserted above it.
			view.Grid.CurrentCell = view.Grid[0, 2];
			view.Grid.BeginEdit(true);
			view.Grid.EditingControl.Text = "Roma";
			m_Window.ClickMenu("tsiEditRowsInsert");
			// The new blank row goes above Roma's row, and the edited value stays with that row
			// rather than with the row now at its old index.
			Assert.Equal(new object[] { "Oslo", DBNull.Value, DBNull.Value, "Roma", DBNull.Value }, view.Table.Rows.Cast<System.Data.DataRow>().Select(r => r[0]));
		}

		[Fact]
		public void HideAndShowTheSelectedColumnAndRow()
		{
			DataView view = OpenData();
			// Column 1 is Count; Hide and Show act on the current cell's column, and later on row
			// 1 the same way.
			view.Grid.CurrentCell = view.Grid[1, 0];

			m_Window.ClickMenu("tsiEditColumnsHide");
			Assert.False(view.Grid.Columns["Count"].Visible);
			m_Window.ClickMenu("tsiEditColumnsShow");
			Assert.True(view.Grid.Columns["Count"].Visible);
			view.Grid.CurrentCell = view.Grid[0, 1];
			m_Window.ClickMenu("tsiEditRowsHide");
			Assert.False(view.Grid.Rows[1].Visible);
			m_Window.ClickMenu("tsiEditRowsShow");
			Assert.True(view.Grid.Rows[1].Visible);
		}

		[Fact]
		public void AddAndRemoveTheConditionOfAProgram()
		{
			NewProgram(Code);
			CodeTask program = Program;
			m_Window.Call("SelectElement", program);
			// The single text box gets the condition, and removing it asks for confirmation,
			// answered Yes.
			Answer("OK", "&SYSERR = 0");

			m_Window.ClickMenu("tsiEditConditionAdd");
			Assert.Equal("&SYSERR = 0", m_Window.Project.DecisionManager.GetDecisionForElement(program).Condition);
			Answer("Yes");
			m_Window.ClickMenu("tsiEditConditionRemove");
			Assert.Null(m_Window.Project.DecisionManager.GetDecisionForElement(program));
		}

		[Fact]
		public void EditCommandsFollowTheFocusAndDeleteAsksThenDeletesTheTreesItem()
		{
			EnhancedEditorControl editor = NewProgram(string.Empty);
			Control tree = m_Window.Field<Control>("prjTreeView");
			tree.Focus();
			m_Window.Pump();
			// Opening the Edit drop-down while the tree has the focus and then moving the focus
			// back checks that the items are enabled again from the editor, not kept from the
			// tree.
			m_Window.Call("_OnEditDropDownOpening", null, EventArgs.Empty);
			editor.Focus();
			m_Window.Pump();
			// Code entered through SelectedText reaches the program, which is what enables Run.
			editor.SelectedText = Code;
			editor.Select(0, 0);
			m_Window.Pump();
			Assert.True(m_Window.Field<ToolStripItem>("tsiEditFind").Enabled, "Ctrl+F works in the editor");
			Assert.True(m_Window.Field<ToolStripItem>("tsbUndo").Enabled);
			Assert.True(m_Window.Field<ToolStripItem>("tsiProgramRun").Enabled, "F8 runs the program typed into a new editor");

			m_Window.Call("SelectElement", Program);
			tree.Focus();
			m_Window.Pump();
			Assert.True(m_Window.Field<ToolStripItem>("tsiEditDelete").Enabled);
			Answer("Yes");
			// Delete from the tool bar, with the tree focused, asks once and removes the program.
			m_Window.Click("tsbDelete");
			Assert.Single(m_Window.ClosedDialogs);
			Assert.Empty(m_Window.Project.GetElementList().OfType<CodeTask>());
		}

		[Fact]
		public void InsertColumnAsksToUnprotectAndPutsTheColumnBeforeTheCurrentOne()
		{
			DataView view = OpenData();
			view.Grid.CurrentCell = view.Grid[1, 0];
			// Yes answers the unprotect question; the Insert Column dialog gets the name Note.
			m_Window.AnswerDialog = f =>
			{
				if (f.Text != "Insert Column")
					return DialogResult.Yes;
				MainWindow.All<TextBox>(f).Single().Text = "Note";
				return DialogResult.OK;
			};

			m_Window.ClickMenu("tsiEditColumnsInsert");
			view.Grid.Focus(); // the user clicks back into the grid after answering
			// Turning protection back on writes the table, so the file header shows Note before
			// Count, the column that was current.
			m_Window.ClickMenu("tsiEditProtectData");

			Assert.Equal("City,Note,Count", File.ReadAllLines(Path.Combine(m_Folder, "cities.csv"))[0]);
		}

		#endregion

		#region View

		[Fact]
		public void MaximizeWorkspaceHidesTheDockedViewsUntilClickedAgain()
		{
			Control tree = m_Window.Field<Control>("prjTreeView");

			m_Window.ClickMenu("tsiViewMaximizeWorkspace");
			Assert.False(tree.Visible);
			m_Window.ClickMenu("tsiViewMaximizeWorkspace");
			// The second click restores the docked views.
			Assert.True(m_Window.Field<ToolStripMenuItem>("tsiViewMaximizeWorkspace").Checked, "shown checked when the menu opened");
			Assert.True(tree.Visible);
		}

		[Fact]
		public void WorkspaceLayoutSplitsTheContentAreaIntoTiles()
		{
			// Side by Side makes two content tiles; Single goes back to one.
			m_Window.ClickMenu("tsiViewWorkspaceSideBySide");
			Assert.Equal(2, MainForm.AllContentPanels.Count);
			Assert.True(m_Window.Field<ToolStripMenuItem>("tsiViewWorkspaceSideBySide").Checked);
			m_Window.ClickMenu("tsiViewWorkspaceSingle");
			Assert.Single(MainForm.AllContentPanels);
		}

		[Fact]
		public void ProjectLogShowsTheRunsAndItsToolBarClearsIt()
		{
			NewProgram(Code);
			m_Window.Call("SelectElement", Program);
			m_Window.ClickMenu("tsiProgramRun");
			// Running the program appends to the project log; PumpUntil waits until its text shows
			// the code.
			Assert.True(m_Window.PumpUntil(() => m_Window.Project.ProjectLog.Text.Contains("x = 1;")));

			m_Window.ClickMenu("tsiViewLog");
			// The log's panel is found among the active panels of every tile by its element.
			ContentViewPanel log = MainForm.AllContentPanels.Select(p => p.ActiveViewPanel).Single(p => p.Element == m_Window.Project.ProjectLog);
			Assert.Contains("x = 1;", MainWindow.All<EnhancedEditorControl>(log.View).First().Text);
			m_Window.Field<ToolStrip>("tsProjectLogToolStrip").Items.Cast<ToolStripItem>().Single(i => i.Text == "Clear Log").PerformClick();
			Assert.Equal(string.Empty, m_Window.Project.ProjectLog.Text);
		}

		[Fact]
		public void MacroVariablesManagesThePromptsOfTheProject()
		{
			// Save answers the Prompt Manager, whose text boxes get the name CITY and its prompt.
			Answer("Save", "CITY", "Which city?");

			m_Window.ClickMenu("tsiViewMacroVariables");

			Assert.Equal(new[] { "Prompt Manager" }, m_Window.ClosedDialogs);
			Assert.Equal("Which city?", m_Window.Project.Parameters.ParametersCollection.Single(p => p.Name == "CITY").Prompt);
		}

		[Fact]
		public void ResetDockingWindowsShowsEveryDockedView()
		{
			// No control of the program calls it: the handler is run as a menu item would.
			m_Window.ClickMenu("tsiViewMaximizeWorkspace");

			m_Window.Call("OnResetDockingWindows", null, EventArgs.Empty);

			Assert.True(m_Window.Field<Control>("prjTreeView").Visible);
			Assert.False(m_Window.Field<DockingManager>("dockingManager").WorkspaceMaximized);
		}

		[Fact]
		public void CycleDockingWindowsMovesTheFocusToTheNextDockedView()
		{
			// No key of the program calls it (OnMainFormKeyDown is empty): the handler is run as the key would.
			Control tree = m_Window.Field<Control>("prjTreeView");
			tree.Focus();

			// With true the handler moves on to the next view: the focus leaves the tree and the
			// docking manager reports another focused control.
			m_Window.Call("OnCycleNextDockingWindow", true);

			Assert.False(tree.ContainsFocus);
			Assert.NotNull(m_Window.Field<DockingManager>("dockingManager").ControlWithFocus);
		}

		#endregion

		#region Tasks

		[Fact]
		public void NoAnalysisTaskIsInstalledSoTheirMenusAreHidden()
		{
			// Available is false for items taken off the menu, not merely disabled.
			foreach (string menu in new[] { "tsiTasksDescribe", "tsiTasksGraph", "tsiTasksAnova", "tsiTasksRegression", "tsiTasksTimeSeries" })
				Assert.False(m_Window.Field<ToolStripItem>(menu).Available);
		}

		[Fact]
		public void FilterAndSortMakesAFilterOfTheActiveData()
		{
			OpenData();
			// The dialog's text boxes take the filter first, then the sort column.
			Answer("Save", "Count > 1", "City");

			m_Window.ClickMenu("tsiTasksDataFilter");

			SimpleQuery filter = m_Window.Project.GetElementList().OfType<SimpleQuery>().Single();
			Assert.Equal("Count > 1", filter.Filter);
			Assert.Equal("City", filter.Sort);
		}

		[Fact]
		public void QueryBuilderMakesAQueryOfTheActiveDataOfferingTheProjectsTables()
		{
			string towns = Path.Combine(m_Folder, "towns.csv");
			File.WriteAllText(towns, "Town\nBergen\n");
			// A second table is added first, so the project holds two tables for the query builder
			// to offer.
			m_Window.Call("AddExistingData", new DNADecoder(towns), true);
			OpenData();
			int offered = 0;
			Form owner = null;
			m_Window.AnswerDialog = f =>
			{
				offered = MainWindow.All<ListBox>(f).First().Items.Count;
				owner = f.Owner;
				return MainWindow.Press(f, "OK");
			};

			m_Window.ClickMenu("tsiTasksDataAdvancedQuery");

			Assert.Single(m_Window.Project.GetElementList().OfType<Query>());
			// The first list box offered both tables, and the dialog was owned by the main form.
			Assert.Equal(2, offered);
			Assert.Same(m_Window.Form, owner);
		}

		[Fact]
		public void AppendTableMakesAnAppendTaskOfTheActiveData()
		{
			OpenData();
			// Save accepts the Append dialog as it opens.
			Answer("Save");

			m_Window.ClickMenu("tsiTasksDataAppendTable");

			Assert.Single(m_Window.Project.GetElementList().OfType<AppendTask>());
		}

		[Fact]
		public void TemplateManagerRunsATemplateAndComesBackAfterTheTask()
		{
			// A template of the Query Builder, one of the window's own tasks, and one of a task not installed.
			string query = Template("{A0E93F47-6C2B-4D15-8B7E-51F2C9D8E604}"), other = Template(Guid.NewGuid().ToString("B"));
			bool otherRuns = true;
			List<ToolStripItem> menu = null;
			m_Window.AnswerDialog = f =>
			{
				TreeView templates = MainWindow.All<TreeView>(f).FirstOrDefault();
				if (templates == null)
					return DialogResult.Cancel;
				templates.SelectedNode = templates.Nodes.Cast<TreeNode>().Single(n => (string)n.Tag == other);
				// ClosedDialogs holds more than one entry only on the second Template Manager
				// visit, after the Query Builder has closed.
				if (m_Window.ClosedDialogs.Count > 1)
				{
					// Back after the task: the other template is deleted, the query's renamed; the Task Templates menu follows.
					MainWindow.Press(f, "Delete");
					TreeNode renamed = templates.Nodes.Cast<TreeNode>().Single(n => (string)n.Tag == query);
					// The rename is raised through the protected OnAfterLabelEdit, as an edited
					// label would raise it.
					typeof(TreeView).GetMethod("OnAfterLabelEdit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(templates, new object[] { new NodeLabelEditEventArgs(renamed, "Renamed test") });
					menu = m_Window.Field<ToolStripMenuItem>("tsiTasksTaskTemplates").DropDownItems.Cast<ToolStripItem>().ToList();
					return DialogResult.Cancel;
				}
				// On the first visit, Run must be disabled for the template of the task that is
				// not installed; then the query template is run.
				otherRuns = MainWindow.All<Button>(f).Single(b => b.Text == "&Run").Enabled;
				templates.SelectedNode = templates.Nodes.Cast<TreeNode>().Single(n => (string)n.Tag == query);
				return MainWindow.Press(f, "Run");
			};
			try
			{
				m_Window.ClickMenu("tsiTasksTemplateManager");

				Assert.Equal(new[] { "Template Manager", "Query Builder", "Template Manager" }, m_Window.ClosedDialogs);
				Assert.False(otherRuns);
				Assert.False(File.Exists(other));
				Assert.DoesNotContain(menu, i => (string)i.Tag == other);
				// The menu shows each template's name followed by "...".
				Assert.Contains(menu, i => (string)i.Tag == query && i.Text == "Renamed test...");
			}
			finally
			{
				File.Delete(query);
				File.Delete(other);
			}
		}

		private static string Template(string clsid)
		{
			// Each template is a .ctt file with a random name in the templates folder, holding
			// only a name and a class id; the test deletes both files in finally.
			string template = Path.Combine(TaskTemplateUtilities.TaskTemplatesDirectory, Guid.NewGuid().ToString("N") + ".ctt");
			File.WriteAllText(template, "<TaskTemplate Name='Jobs test' Clsid='" + clsid + "' />");
			return template;
		}

		#endregion

		#region OLAP

		private ToolStripMenuItem Olap(string item)
		{
			return m_Window.Field<ToolStripMenuItem>("tsiTasksOlap" + item);
		}

		[Fact]
		public void CubeViewCommandsChangeTheViewWhileItHasTheFocus()
		{
			// The view shows the measure summed by the first dimension; each command changes it and what the menu shows.
			MDDBView view = OpenCube();
			TextBox shown = MainWindow.All<TextBox>(view).First();
			// Sales summed by region: North 100 + 20 = 120, South 80, East 150.
			Assert.Matches(@"North +120\s+South +80\s+East +150", shown.Text);
			m_Window.ClickMenu("tsiTasksOlapSort");
			// Sort orders the sums from largest to smallest.
			Assert.Matches(@"East +150\s+North +120\s+South +80", shown.Text);
			m_Window.ClickMenu("tsiTasksOlapPivot");
			// Pivot lays the regions across a single Sales row.
			Assert.Matches(@"Sales +150 +120 +80", shown.Text);
			m_Window.ClickMenu("tsiTasksOlapBack");
			m_Window.ClickMenu("tsiTasksOlapBarChart");
			// The largest sum, 150, gets the full 40-character bar.
			Assert.Contains("East    " + new string('#', 40) + " 150", shown.Text);
			// Pivoted, the chart still has a bar for each value.
			m_Window.ClickMenu("tsiTasksOlapPivot");
			Assert.Matches(@"Sales +East +#{40} 150\s+Sales +North +#+ 120\s+Sales +South +#+ 80", shown.Text);
			m_Window.ClickMenu("tsiTasksOlapPivot");
			// The second Pivot returns the view to unpivoted; each of these four items is clicked
			// once.
			foreach (string item in new[] { "DesynchronizeViews", "TileViews", "DataDimensions", "EditViewMDXEditor" })
				m_Window.ClickMenu("tsiTasksOlap" + item);
			Assert.Contains("Dimensions: Region, Product", MainWindow.All<TextBox>(view).ElementAt(1).Text);
			m_Window.ClickMenu("tsiTasksOlapCreateReportSnapshot");

			// The drop-down handler sets checks and states from the view: Sort on, Pivot off after
			// two pivots, Back possible, Forward not.
			m_Window.Call("_OnOlapDropDownOpening", null, EventArgs.Empty);
			Assert.True(Olap("Sort").Checked && !Olap("Pivot").Checked && Olap("Back").Enabled && !Olap("Forward").Enabled && Olap("DataDimensions").Checked);
			Assert.True(Olap("SynchronizeViews").Available && Olap("TabViews").Available && !Olap("TileViews").Available);
			// Current View has an item of its own (one item has one owner: Synchronize Views has the placeholder).
			Assert.Same(Olap("CurrentView").DropDown, Olap("CurrentView").DropDownItems.Cast<ToolStripItem>().Single().Owner);
			ReportBuilderElement report = m_Window.Project.GetElementList().OfType<ReportBuilderElement>().Single();
			Assert.True(report.IsSnapshot);
			// The snapshot report has one item, whose result file names the chart, measure,
			// dimension and sort.
			Assert.Contains("Bar Chart: Sales by Region, sorted", File.ReadAllText(report.Items.Single().ODSResult.LocalFilePath));

			m_Window.ClickMenu("tsiViewTaskList");
			m_Window.Call("_OnOlapDropDownOpening", null, EventArgs.Empty);
			// Once the Task List has taken the view over from the cube, New View and Create Slice
			// are disabled.
			Assert.False(Olap("NewView").Enabled || Olap("CreateSlice").Enabled);
		}

		[Fact]
		public void CreateSliceOfTheCubeShownMakesACubeTask()
		{
			MDDBView view = OpenCube();
			// Save accepts the MDX typed into the slice dialog, and the new slice points at the
			// cube's element.
			Answer("Save", "SELECT {[Measures].[Sales]} ON COLUMNS FROM [Sales]");

			m_Window.ClickMenu("tsiTasksOlapCreateSlice");

			CubeTask slice = m_Window.Project.GetElementList().OfType<CubeTask>().Single();
			Assert.Same(view.Element, slice.Cube);
			Assert.StartsWith("SELECT", slice.Mdx);
		}

		#endregion

		#region Program

		[Fact]
		public void RunSelectionRunsOnlyTheSelectedCode()
		{
			EnhancedEditorControl editor = NewProgram("data a; run;\ndata b; run;");
			// The first 12 characters are exactly "data a; run;".
			editor.Select(0, 12);

			m_Window.ClickMenu("tsiProgramRunSelection");

			// The program's log appears once the run ends, and it holds only the selected step.
			Assert.True(m_Window.PumpUntil(() => m_Window.Project.GetLog(Program) != null));
			string log = ((Log)m_Window.Project.GetLog(Program)).Text;
			Assert.Contains("data a; run;", log);
			Assert.DoesNotContain("data b", log);
		}

		[Fact]
		public void RunFlowRunsEveryProgramOfTheFlow()
		{
			NewProgram("data a; run;");
			CodeTask first = Program;
			NewProgram("data b; run;");
			// A shortcut to the first program runs it too, and leaves it free when the run is over.
			m_Window.Project.AddElement(new ShortCutToTask(first, first.Container));

			ToolStripDropDownItem run = m_Window.Field<ToolStrip>("tsProcessFlowToolStrip").Items.OfType<ToolStripDropDownItem>().First();
			// The run drop-down is filled by its opening handler; its third item runs the flow.
			m_Window.Call("OnPfdRunDropDownOpening", run, EventArgs.Empty);
			run.DropDownItems[2].PerformClick();

			Assert.True(m_Window.PumpUntil(() => m_Window.Project.GetLog(first) != null && m_Window.Project.GetLog(Program) != null));
			Assert.Contains("data b; run;", ((Log)m_Window.Project.GetLog(Program)).Text);
			Assert.False(first.IsInUse);
		}

		[Fact]
		public void StopCancelsTheRunningJob()
		{
			NewProgram(Code);
			CodeTask program = Program;
			m_Window.Call("SelectElement", program);
			Server server = (Server)new Broker().Root.Servers[program.Server];
			// Holding the workspace's private lock keeps the server busy, so the job reaches
			// Running and stays there.
			object session = typeof(GARRETRAInterop.Workspace).GetField("m_Lock", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(server.GARRETRAWorkspace());
			lock (session)
			{
				// The server is busy: the job waits in its session.
				m_Window.ClickMenu("tsiProgramRun");
				Assert.True(m_Window.PumpUntil(() => JobManager.ActiveJobs.Cast<Job>().Any(j => j.Element == program && j.Status == JobStatus.Running)));
				// Should other jobs be waiting too, the Stop dialog lists them all: only this one is stopped.
				m_Window.AnswerDialog = f =>
				{
					CheckedListBox jobs = MainWindow.All<CheckedListBox>(f).Single();
					for (int i = 0; i < jobs.Items.Count; i++)
						jobs.SetItemChecked(i, ((Job)jobs.Items[i]).Element == program);
					return DialogResult.OK;
				};
				// Stop is clicked while the lock is still held; once the lock is released, the
				// program's log carries the cancellation note.
				m_Window.ClickMenu("tsiProgramStop");
			}

			Assert.True(m_Window.PumpUntil(() => m_Window.Project.GetLog(program) != null));
			Assert.Contains("NOTE: The job was cancelled.", ((Log)m_Window.Project.GetLog(program)).Text);
		}

		[Fact]
		public void SelectServerSetsTheServerOfTheProgram()
		{
			NewProgram(Code);
			CodeTask program = Program;
			m_Window.Call("SelectElement", program);
			// With the server cleared, clicking Local is the only source of the value.
			program.Server = string.Empty;

			// The opening handler fills Select Server with one item per server, found here by
			// name.
			m_Window.Call("_OnProgramDropDownOpening", null, EventArgs.Empty);
			m_Window.Field<ToolStripMenuItem>("tsiProgramSelectServer").DropDownItems["Local"].PerformClick();

			Assert.Equal("Local", program.Server);
		}

		[Fact]
		public void ConnectOpensASessionOnTheServerOfTheProgram()
		{
			NewProgram(Code);
			Server server = (Server)new Broker().Root.Servers[Program.Server];
			Answer("Yes");
			// Disconnecting first gives the connect button work to do; Yes answers its prompt.
			Assert.True(server.Disconnect());

			// Connect buttons are tagged with their element, and the last one for this program is
			// clicked.
			m_Window.Field<IEnumerable<ToolStripButton>>("lsContextConnectButton").Last(b => b.Tag == Program).PerformClick();

			Assert.True(m_Window.PumpUntil(() => server.IsConnected));

			// A server that does not answer: the user is told.
			Server far = new Server("Far", "far.example", null, new List<KeyValuePair<string, string>>(), Server.eLoginStyle.INTEGRATED);
			new Broker().Root.Servers.Add(far);
			string told = null;
			m_Window.AnswerDialog = f => { told = MainWindow.MessageOf(f); return DialogResult.OK; };
			try
			{
				Program.Server = far.Name;
				m_Window.Field<IEnumerable<ToolStripButton>>("lsContextConnectButton").Last(b => b.Tag == Program).PerformClick();
				Assert.True(m_Window.PumpUntil(() => told != null));
			}
			finally
			{
				((List<GARRETRA.EG.SDS.Model.Base>)typeof(GARRETRA.EG.SDS.Model.Collection).GetField("m_Items", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(new Broker().Root.Servers)).Remove(far);
			}
			Assert.Contains("No server answers at far.example", told);
		}

		[Fact]
		public void AnalyzeProgramListsItsSteps()
		{
			NewProgram("data a;\nx = 1;\nrun;\nproc print data=a;\nrun;");
			m_Window.Call("SelectElement", Program);
			string[] steps = null;
			m_Window.AnswerDialog = f =>
			{
				steps = MainWindow.All<ListBox>(f).Single().Items.Cast<string>().ToArray();
				return DialogResult.Cancel;
			};

			m_Window.ClickMenu("tsiProgramAnalyzeFlow");

			// The list shows only the first line of each step.
			Assert.Equal(new[] { "data a;", "proc print data=a;" }, steps);
		}

		[Fact]
		public void RecordAndRunAnEditorMacro()
		{
			EnhancedEditorControl editor = NewProgram(string.Empty);
			m_Window.ClickMenu("tsiProgramMacrosRecordNew");
			// Keys are raised while recording; stopping names the macro finish, and running it
			// types the same text.
			Press(editor, "run;");
			Answer("OK", "finish");
			m_Window.ClickMenu("tsiProgramMacrosStopRecording");
			editor.Focus();

			m_Window.ClickMenu("tsiProgramMacrosRunMacros");

			Assert.Equal("run;", editor.Text);
		}

		[Fact]
		public void AbbreviationsExpandAndTheKeyBindingsAreListed()
		{
			EnhancedEditorControl editor = NewProgram(string.Empty);
			// pp is defined to expand to the PROC PRINT step; a Tab after it in the editor expands
			// it.
			Answer("OK", "pp", "proc print; run;");
			m_Window.ClickMenu("tsiProgramAddAbbreviation");
			editor.Focus();
			m_Window.ClickMenu("tsiProgramShowKeyboardBindings");

			editor.Text = "pp";
			editor.SelectionStart = 2;
			Press(editor, "\t");

			Assert.Equal("proc print; run;", editor.Text);
			Assert.Equal("Keyboard Shortcuts", m_Window.ClosedDialogs.Last());
		}

		[Fact]
		public void EditorOptionsSetsTheFontOfTheEditors()
		{
			EnhancedEditorControl editor = NewProgram(Code);
			m_Window.AnswerDialog = f =>
			{
				// The sizes list is the one that offers 72; 14 is picked and OK pressed.
				ListBox sizes = MainWindow.All<ListBox>(f).Single(l => l.Items.Cast<object>().Any(i => i.ToString() == "72"));
				sizes.SelectedIndex = sizes.FindStringExact("14");
				MainWindow.All<Button>(f).Single(b => b.Text == "OK").PerformClick();
				return f.DialogResult;
			};

			m_Window.ClickMenu("tsiProgramEditorOptions");

			Assert.Equal(new[] { "Font" }, m_Window.ClosedDialogs);
			Assert.Equal(14, editor.Font.SizeInPoints);
		}

		[Fact]
		public void SplitShowsTheProgramInSeveralPanes()
		{
			NewProgram(Code);
			Control view = FocusedView;

			// Split Both gives four panes that each show the code; Split None leaves one editor.
			m_Window.ClickMenu("tsiProgramSplitBoth");
			Assert.Equal(4, MainWindow.All<EnhancedEditorControl>(view).Count(e => e.Text == Code));
			m_Window.ClickMenu("tsiProgramSplitNone");
			Assert.Single(MainWindow.All<EnhancedEditorControl>(view));
		}

		[Fact]
		public void ScheduleTheFlowOfASavedProject()
		{
			NewProgram(Code);
			// Schedule is not offered for a program of an unsaved project; after Save As, the
			// flow's tree item offers Schedule Process Flow.
			Assert.Null(MainWindow.ContextItem(m_Window.Field<GARRETRA.EG.Controls.ProcessFlowView>("pcsFlowView").ProcessView, Program, "Schedule..."));
			m_Window.Project.SaveAs(new SaveAsPath(new FileInfo(Path.Combine(m_Folder, "jobs.egp"))), null);
			m_Window.AnswerDialog = f =>
			{
				// Add in the schedule dialog makes a schedule, which lands in the project's
				// SCHEDULES container.
				MainWindow.All<Button>(f).Single(b => b.Text == "Add").PerformClick();
				return DialogResult.OK;
			};

			MainWindow.ContextItem(m_Window.Field<GARRETRA.EG.Controls.ProjectTreeView>("prjTreeView"), Program.GetContainer(), "Schedule Process Flow...").PerformClick();

			ScheduleElement schedule = m_Window.Project.GetElementList().OfType<ScheduleElement>().Single();
			Assert.True(schedule.IsScheduled);
			Assert.Same(m_Window.Project.GetDefaultContainer(ContainerType.SCHEDULES), schedule.GetContainer());
			schedule.CleanUp(true, true);
		}

		[Fact]
		public void CreateCodeTemplateMakesAProgramOfTheTasksCode()
		{
			NewProgram(Code);
			CodeTask program = Program;

			// The code template becomes the newest program: a different object with the same code.
			MainWindow.ContextItem(m_Window.Field<GARRETRA.EG.Controls.ProcessFlowView>("pcsFlowView").ProcessView, program, "Create Code Template").PerformClick();

			Assert.NotSame(program, Program);
			Assert.Equal(Code, Program.SubmitString);
		}

		#endregion
	}
}
