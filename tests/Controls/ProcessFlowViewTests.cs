/*
 * Tests of the process flow view on one project whose flow holds three code tasks, with A linked
 * to B and C standing alone. Run and stored-process requests are captured through canvas events as
 * lists of element labels. xUnit builds a new instance for each test, so every test starts from
 * this fixture. The tests check which elements a run takes for the flow, the branch, the selection
 * and the project; how the active flow follows the active element and deletions; and that box
 * positions survive a save and reopen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using GARRETRA.EG.Controls;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Services;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.Controls
{
	public class ProcessFlowViewTests
	{
		private readonly ProjectCollection m_Project = new ProjectCollection();
		private readonly ContainerElement m_Flow;
		private readonly CodeTask m_A;
		private readonly CodeTask m_B;
		private readonly CodeTask m_C;
		private readonly ProcessFlowView m_View = new ProcessFlowView();
		/// <summary>
		/// Each entry is one run request, holding the labels of its processes in the order the
		/// request lists them, so Last() is the most recent request.
		/// </summary>
		private readonly List<string[]> m_Runs = new List<string[]>();

		public ProcessFlowViewTests()
		{
			m_Flow = m_Project.AddContainer(ContainerType.Pfd);
			m_A = AddCode("A", m_Flow, "data a; run;");
			m_B = AddCode("B", m_Flow, "proc print data=a; run;");
			m_C = AddCode("C", m_Flow, "data c; run;");
			m_Project.AddLink(m_A, m_B);
			m_View.AddProject(m_Project);
			// The cast to Element treats each process's Runnable as a project element, and its
			// label turns each request into a short letter sequence for the assertions.
			m_View.ProcessView.RunProcessFlowEvent += (s, e) => m_Runs.Add(e.ProcessList.Select(p => ((Element)p.Runnable).Label).ToArray());
		}

		private CodeTask AddCode(string label, ContainerElement flow, string code)
		{
			// The task takes the flow's ID as its parent and SubmitString as its code; with an
			// empty string the view must not count the task as runnable.
			CodeTask task = new CodeTask(label, flow.ID) { SubmitString = code };
			m_Project.AddElement(task);
			return task;
		}

		[Fact]
		public void RunRequestsFollowTheFlowTheBranchTheSelectionAndTheProject()
		{
			// An empty task and a second flow holding D show what each scope leaves out: the flow
			// run skips Empty and D, and only the project run reaches D.
			CodeTask empty = AddCode("Empty", m_Flow, string.Empty);
			ContainerElement second = m_Project.AddContainer(ContainerType.Pfd);
			AddCode("D", second, "data d; run;");

			m_View.RunFlow();
			Assert.Equal(new[] { "A", "B", "C" }, m_Runs.Last());

			// Nothing is selected yet, so a selection run is refused; selecting A makes A the head
			// of a branch that follows its link to B.
			Assert.False(m_View.CanRun);
			m_View.SetState(m_A, true);
			Assert.True(m_View.CanRunBranch);
			m_View.RunBranch();
			Assert.Equal(new[] { "A", "B" }, m_Runs.Last());

			// With two elements selected a branch run is refused; after A is deselected only C
			// remains, and Run takes just that task.
			m_View.SetState(m_C, true);
			Assert.False(m_View.CanRunBranch);
			m_View.SetState(m_A, false);
			m_View.Run();
			Assert.Equal(new[] { "C" }, m_Runs.Last());

			// SetState with null and false clears the selection; then only the empty task is
			// selected, which leaves nothing to run, so the request count must not change.
			m_View.SetState(null, false);
			m_View.SetState(empty, true);
			Assert.False(m_View.CanRun);
			int runs = m_Runs.Count;
			m_View.Run();
			Assert.Equal(runs, m_Runs.Count);

			// With the project as the active element, Run takes every flow in turn, yet the active
			// flow stays the first one.
			m_View.ActiveElement = m_Project;
			Assert.True(m_View.CanRunProject);
			m_View.Run();
			Assert.Equal(new[] { "A", "B", "C", "D" }, m_Runs.Last());
			Assert.Same(m_Flow, m_View.ActiveFlow);
		}

		[Fact]
		public void StoredProcessRequestTakesTheSelectionOrTheWholeFlow()
		{
			// The first request comes while nothing is selected and takes the whole flow; after B
			// is selected the second takes only B, without A, which feeds it.
			List<string[]> requests = new List<string[]>();
			m_View.ProcessView.CreateStoredProcessEvent += (s, e) => requests.Add(e.ProcessList.Select(p => ((Element)p.Runnable).Label).ToArray());

			m_View.ProcessView.CreateStoredProcessFromFlow();
			m_View.SetState(m_B, true);
			m_View.ProcessView.CreateStoredProcessFromFlow();

			Assert.Equal(new[] { "A", "B", "C" }, requests[0]);
			Assert.Equal(new[] { "B" }, requests[1]);
		}

		[Fact]
		public void ActiveElementShowsItsFlowAndDeletingTheFlowFallsBackToAnother()
		{
			// Activating an element of the second flow makes that flow active and selects the
			// element; deleting the flow moves the view back to the remaining flow and empties the
			// selection.
			ContainerElement second = m_Project.AddContainer(ContainerType.Pfd);
			CodeTask d = AddCode("D", second, "data d; run;");

			m_View.ActiveElement = d;
			Assert.Same(second, m_View.ActiveFlow);
			Assert.Equal(new Element[] { d }, m_View.ProcessView.GetSelectedElements());

			m_Project.DeleteItemNoPrompt(second);
			Assert.Same(m_Flow, m_View.ActiveFlow);
			Assert.Empty(m_View.ProcessView.GetSelectedElements());

			// After RemoveProject no container is active; a project without flows becomes the
			// active container while the active flow stays null.
			m_View.RemoveProject();
			Assert.Null(m_View.ActiveContainer);
			ProjectCollection empty = new ProjectCollection();
			m_View.AddProject(empty);
			Assert.Null(m_View.ActiveFlow);
			Assert.Same(empty, m_View.ActiveContainer);
		}

		[Fact]
		public void NewElementsGoRightOfTheirInputsAndMovedBoxesAreSavedWithTheProject()
		{
			// Boxes are placed when they are created: B, which A feeds, lands to the right of A,
			// and C, which has no inputs, must not overlap A.
			ProcessFlowCanvas canvas = m_View.ProcessView;
			Rectangle a = canvas.GetBounds(m_A);
			Assert.True(canvas.GetBounds(m_B).Left > a.Left);
			Assert.False(canvas.GetBounds(m_C).IntersectsWith(a));

			m_View.SetState(m_A, true);
			// The move of -1000 would push A past the left edge, so X is expected at 0 while Y
			// moves by the full 40, and the move marks the view dirty.
			canvas.MoveSelection(-1000, 40);
			Assert.Equal(new Point(0, a.Y + 40), canvas.GetBounds(m_A).Location);
			Assert.True(m_View.IsDirty);

			// A unique temporary name keeps runs apart, and the finally block deletes the file
			// whatever the assertions do.
			string file = Path.Combine(Path.GetTempPath(), "flow-layout-" + Guid.NewGuid().ToString("N") + ".egp");
			try
			{
				// Saving clears the dirty flag. The reopened project is attached to a fresh view
				// before it is opened; the first flow must become active, A's moved position must
				// come back, and the view must stay clean.
				m_Project.SaveAs(new SaveAsPath(new FileInfo(file)), null);
				Assert.False(m_View.IsDirty);

				ProjectCollection reopened = new ProjectCollection();
				ProcessFlowView view = new ProcessFlowView();
				view.AddProject(reopened);
				List<string> messages;
				reopened.OpenProject(DecoderFactory.Create(new FileInfo(file)), out messages);

				Assert.Equal(m_Flow.ID, view.ActiveFlow.ID);
				Assert.Equal(new Point(0, a.Y + 40), view.ProcessView.GetBounds(reopened.GetElement(m_A.ID)).Location);
				Assert.False(view.IsDirty);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
