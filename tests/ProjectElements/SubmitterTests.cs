/*
 * Runs code tasks through Submitter and checks the logs, the error flags and the cases where
 * nothing is submitted. The class is in the "ServerModel" collection, so it never runs in parallel
 * with the server model tests. RunAndWait submits a list and blocks until each job has finished
 * and its element has stopped running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.ProjectElements;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.ProjectElements
{
	[Collection("ServerModel")]
	public class SubmitterTests
	{
		/// <summary>
		/// Upper bound for each wait. A job that does not finish in 20 seconds fails the Assert in
		/// RunAndWait.
		/// </summary>
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

		private static CodeTask AddProgram(ProjectCollection project, string code)
		{
			CodeTask program = new CodeTask("Program", null) { SubmitString = code };
			project.AddElement(program);
			return program;
		}

		/// <summary>Runs the list without a synchronization context and waits until every job has ended.</summary>
		private static IList<Job> RunAndWait(ProjectCollection project, IList<ProcessObject> list)
		{
			// The current context is cleared for the run and restored in finally, so the context
			// the test runner installed is not in place during submission.
			SynchronizationContext old = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(null);
			try
			{
				IList<Job> jobs = Submitter.Submit(list, project, true);
				foreach (Job job in jobs)
				{
					// The event starts set when the job has already Completed or Failed, so a job
					// that ended before the handler was attached does not make the wait time out.
					ManualResetEvent ended = new ManualResetEvent(job.Status == JobStatus.Completed || job.Status == JobStatus.Failed);
					job.Finished += delegate { ended.Set(); };
					Assert.True(ended.WaitOne(Wait));
				}
				// A job's end and its element's IsRunning flag are checked separately. This waits
				// up to Wait for every element to stop running.
				SpinWait.SpinUntil(() => jobs.All(j => !j.Element.IsRunning), Wait);
				return jobs;
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(old);
			}
		}

		[Fact]
		public void AFinishedRunPutsItsLogIntoTheProjectAndReplacesTheLastOne()
		{
			ProjectCollection project = new ProjectCollection();
			CodeTask program = AddProgram(project, "data x;\nrun;");
			List<Element> updated = new List<Element>();
			// The lock guards the list in case the event is raised on a thread other than the
			// test's.
			project.UpdateElementView += (s, e) => { lock (updated) { updated.Add(e.element); } };
			project.ProjectLog.Enabled = true;

			RunAndWait(project, new[] { new ProcessObject(program, project) });
			Log log = (Log)project.GetLog(program);
			Assert.Contains("data x;", log.Text);
			Assert.Same(program, log.GetParent());
			Assert.False(program.HasError);
			Assert.False(program.IsRunning);
			Assert.Contains(program, updated);
			Assert.Contains("data x;", project.ProjectLog.Text);

			// The second run is expected to reuse the same Log element and replace its text,
			// leaving the program with exactly one log child.
			program.SubmitString = "proc means;\nrun;";
			RunAndWait(project, new[] { new ProcessObject(program, project) });
			Assert.Same(log, project.GetLog(program));
			Assert.Contains("proc means;", log.Text);
			Assert.DoesNotContain("data x;", log.Text);
			Assert.Single(project.GetChildren(program).OfType<Log>());
		}

		[Fact]
		public void AFailedRunMarksTheElementAndCancelledPromptsRunNothing()
		{
			ProjectCollection project = new ProjectCollection();
			CodeTask program = AddProgram(project, "run;");
			// An unknown server makes the run fail. The log gets an ERROR line, and both HasError
			// and HasSubmitError are set.
			program.Server = "NoSuchServer";
			RunAndWait(project, new[] { new ProcessObject(program, project) });
			Assert.Contains("ERROR:", ((Log)project.GetLog(program)).Text);
			Assert.True(program.HasError);
			Assert.True(program.HasSubmitError);

			CodeTask other = AddProgram(project, "data &x; run;");
			SortedListHolder asked = new SortedListHolder();
			// &x is never set, so submitting raises PromptForParameters for one element.
			// Cancelling submits nothing and creates no log.
			project.PromptForParameters += (s, e) => { asked.Count = e.ElementList.Count; e.Cancel = true; };
			Assert.Empty(Submitter.Submit(new[] { new ProcessObject(other, project) }, project, true));
			Assert.Equal(1, asked.Count);
			Assert.Null(project.GetLog(other));

			StoredProcess orphan = new StoredProcess("SP", null);
			project.AddElement(orphan);
			string message = null;
			project.MessageDialog += (s, e) => message = e.Text;
			// Submitting the stored process yields no jobs. The MessageDialog text is expected to
			// name it.
			Assert.Empty(Submitter.Submit(new[] { new ProcessObject(orphan, project) }, project, false));
			Assert.Contains("SP", message);
		}

		private class SortedListHolder
		{
			/// <summary>
			/// -1 marks that the prompt handler never ran.
			/// </summary>
			public int Count = -1;
		}
	}
}
