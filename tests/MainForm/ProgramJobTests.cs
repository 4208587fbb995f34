using System.Linq;
using GARRETRA.EG.ProjectElements;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.MainWindowJobs
{
	[Collection("Main window")]
	public class ProgramJobTests
	{
		private readonly MainWindow m_Window;

		public ProgramJobTests(MainWindow window)
		{
			m_Window = window;
			m_Window.NewProject();
		}

		[Fact]
		public void NewProgramThenRunPutsTheServersLogUnderTheProgram()
		{
			m_Window.Click("tsiFileNewProgram");
			CodeTask program = m_Window.Project.GetElementList().OfType<CodeTask>().Single();
			program.SubmitString = "data a; x = 1; run;\nproc print data=mydata.nosuch; run;";

			m_Window.Call("SelectElement", program);
			m_Window.Click("tsiProgramRun");

			Assert.True(m_Window.PumpUntil(() => m_Window.Project.GetLog(program) != null));
			string log = ((Log)m_Window.Project.GetLog(program)).Text;
			Assert.Contains("data a; x = 1; run;", log);
			Assert.Contains("NOTE", log);
			Assert.Contains("ERROR: The data set MYDATA.NOSUCH is not found.", log);
			Assert.Empty(m_Window.ClosedDialogs);
		}
	}
}
