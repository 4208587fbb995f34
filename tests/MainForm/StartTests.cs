/*
 * Checks what the main window sets up when it starts: the seven top-level menus in the main menu
 * strip, a visible project tree, a parented process flow view, and a project holding one
 * container. It also checks that a profile named on the command line is used by the first-idle
 * handler and cleared afterwards. Unlike the other job tests, the constructor leaves the shared
 * window as it is and opens no new project.
 */
using System.Linq;
using System.Windows.Forms;
using GARRETRA.EG.Controls;
using GARRETRA.EG.ProjectElements;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.MainWindowJobs
{
	[Collection("Main window")]
	public class StartTests
	{
		private readonly MainWindow m_Window;

		public StartTests(MainWindow window)
		{
			m_Window = window;
		}

		[Fact]
		public void TheStartBuildsTheMenusAndViewsAndOpensANewProject()
		{
			MenuStrip menu = m_Window.Form.MainMenuStrip;
			Assert.NotNull(menu);
			foreach (string item in new[] { "tsbFile", "tsbEdit", "tsbView", "tsbTasks", "tsbProgram", "tsbTools", "tsbHelp" })
			{
				// Field reads the named member of the window, so each of the seven menu items must
				// be an item of the main menu strip itself.
				Assert.Contains(m_Window.Field<ToolStripMenuItem>(item), menu.Items.Cast<ToolStripItem>());
			}
			Assert.True(m_Window.Field<ProjectTreeView>("prjTreeView").Visible);
			Assert.NotNull(m_Window.Field<ProcessFlowView>("pcsFlowView").Parent);

			ProjectCollection project = m_Window.Field<ProjectCollection>("project");
			Assert.NotNull(project);
			// A new project starts with a single container.
			Assert.Single(project.ContainerList);
		}

		[Fact]
		public void TheProfileNamedOnTheCommandLineIsUsedAtTheStartOnly()
		{
			// ParseCommandLine stores the profile name in App.ProfileToOpen for the first-idle
			// handler to use.
			App.ParseCommandLine(new[] { "/noprofile", "/profile:JobTestProfile" });
			m_Window.AnswerDialog = f => DialogResult.No;
			// The handler is called directly with a null sender, and the dialog it shows is
			// answered No.
			m_Window.Call("HandleFirstApplicationIdle", null, System.EventArgs.Empty);
			// Clearing the answer keeps it from reaching dialogs in later tests that share this
			// window.
			m_Window.AnswerDialog = null;
			// Later connections (the status bar's repository panel) choose the profile anew.
			Assert.Equal(string.Empty, App.ProfileToOpen);
		}
	}
}
