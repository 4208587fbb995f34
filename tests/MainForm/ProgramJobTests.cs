/*
 * Drives the main window through making a new program, running it, then running it again from its
 * editor, and checks the log each run leaves. The class gets the shared MainWindow fixture of the
 * "Main window" collection. The constructor opens a new project in that window, so the program
 * made in the test is the only one in the project.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EnhancedEditor;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.MainWindowJobs
{
	[Collection("Main window")]
	public class ProgramJobTests
	{
		private readonly MainWindow m_Window;

		/// <summary>
		/// xUnit builds a new instance of the class for each test, so NewProject runs before every
		/// test and each test starts from an empty project in the shared window.
		/// </summary>
		public ProgramJobTests(MainWindow window)
		{
			m_Window = window;
			m_Window.NewProject();
		}

		[Fact]
		public void NewProgramThenRunPutsTheServersLogUnderTheProgram()
		{
			m_Window.Click("tsiFileNewProgram");
			// Single also checks that New Program added exactly one program to the fresh project.
			CodeTask program = m_Window.Project.GetElementList().OfType<CodeTask>().Single();
			// The second step reads a data set that does not exist, so the log has to hold both
			// NOTE lines and the not-found ERROR line checked below.
			program.SubmitString = "data a; x = 1; run;\nproc print data=mydata.nosuch; run;";

			m_Window.Call("SelectElement", program);
			m_Window.Click("tsiProgramRun");

			// The run ends asynchronously. PumpUntil keeps the message loop turning until the log
			// exists, and returns false if it never appears.
			Assert.True(m_Window.PumpUntil(() => m_Window.Project.GetLog(program) != null));
			string log = ((Log)m_Window.Project.GetLog(program)).Text;
			Assert.Contains("data a; x = 1; run;", log);
			Assert.Contains("NOTE", log);
			Assert.Contains("ERROR: The data set MYDATA.NOSUCH is not found.", log);
			// The first run must finish without any dialog being shown and closed.
			Assert.Empty(m_Window.ClosedDialogs);

			// Program > Run again from the program's editor (the flow has its new log selected): No to replacing the
			// results runs a copy, "Program (2)".
			ContentPanel tile = MainForm.AllContentPanels.Single(t => t.VisiblePanels.Any(v => v.Element == program));
			// Run acts on the element whose editor has focus, so the program's panel is made
			// active and its editor, found by its text matching SubmitString, is focused.
			tile.ActiveViewPanel = tile.VisiblePanels.Single(v => v.Element == program);
			MainWindow.All<EnhancedEditorControl>(m_Window.Form).First(c => c.Text == program.SubmitString).Focus();
			m_Window.AnswerDialog = f => DialogResult.No;
			m_Window.ClickMenu("tsiProgramRun");
			CodeTask copy = m_Window.Project.GetElementList().OfType<CodeTask>().Single(p => p.Label == "Program (2)");
			Assert.True(m_Window.PumpUntil(() => m_Window.Project.GetLog(copy) != null));
			// The first program's log is unchanged, which shows the second run went only to the
			// copy.
			Assert.Equal(log, ((Log)m_Window.Project.GetLog(program)).Text);
			Assert.Equal("Run (F8)", m_Window.Field<IEnumerable<ToolStripItem>>("lstContextRunButtons").Last().ToolTipText);
		}
	}
}
