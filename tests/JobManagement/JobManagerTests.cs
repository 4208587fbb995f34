/*
 * Tests submit jobs to the static JobManager against a real broker and its default server, and
 * watch them through the manager's events and each job's Finished event. ServerGate hooks
 * Broker.StateChanged so that the server's next connection blocks inside the handler. That keeps a
 * job held while a test submits or cancels others, and the gate must be released or disposed.
 * CountingContext and WithoutContext choose where job events are raised: posted through a context,
 * or at once on the raising thread. The collection attribute keeps these tests from running in
 * parallel with others of the ServerModel collection.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.SDS.Model;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.JobManagement
{
	[Collection("ServerModel")]
	public class JobManagerTests
	{
		/// <summary>
		/// Upper bound for every wait, so a stuck job fails the test instead of hanging it.
		/// </summary>
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

		/// <summary>A context that runs posted work on the pool and counts it.</summary>
		private class CountingContext : SynchronizationContext
		{
			public int Posts;

			public override void Post(SendOrPostCallback d, object state)
			{
				// Counted with Interlocked because posts can come from several threads; the
				// callback then runs later on the pool, not inline.
				Interlocked.Increment(ref Posts);
				ThreadPool.QueueUserWorkItem(delegate { d(state); });
			}
		}

		/// <summary>Holds the default server's next connection (and so the job worker) until released.</summary>
		private sealed class ServerGate : IDisposable
		{
			public readonly Server Server = (Server)new Broker().Root.Servers[GARRETRA.EG.SDS.Model.Server.DefaultServerName];
			public readonly ManualResetEvent Connecting = new ManualResetEvent(false);
			private readonly ManualResetEvent m_Release = new ManualResetEvent(false);

			public ServerGate()
			{
				// Disconnecting first forces the next use to connect again, so Hold sees the
				// pending state.
				Server.Disconnect();
				Broker.StateChanged += Hold;
			}

			public void Release()
			{
				m_Release.Set();
			}

			public void Dispose()
			{
				Release();
				Broker.StateChanged -= Hold;
			}

			/// <summary>
			/// Runs on whichever thread changed the server state. It signals Connecting, then
			/// blocks that thread until Release or the Wait timeout, so the connection and the job
			/// on it stay pending.
			/// </summary>
			private void Hold(object sender, EventArgs e)
			{
				if (sender == Server && Server.IsPending)
				{
					Connecting.Set();
					m_Release.WaitOne(Wait);
				}
			}
		}

		/// <summary>Runs <paramref name="test"/> without a synchronization context: job events are raised at once.</summary>
		private static void WithoutContext(System.Action test)
		{
			SynchronizationContext old = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(null);
			try
			{
				test();
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(old);
			}
		}

		private static ManualResetEvent WhenFinished(Job job)
		{
			ManualResetEvent finished = new ManualResetEvent(false);
			// The handler only sets the event, so the test thread can wait on it with a timeout.
			job.Finished += delegate { finished.Set(); };
			return finished;
		}

		[Fact]
		public void AJobRunsOnItsServerAndEndsThroughTheSubmittingContext()
		{
			CodeTask program = new CodeTask("Program", "flow");
			Job job = new Job(program, "data x;\nrun;");
			ManualResetEvent finished = WhenFinished(job);
			CountingContext context = new CountingContext();
			SynchronizationContext old = SynchronizationContext.Current;
			using (ServerGate gate = new ServerGate())
			{
				// The counting context is current only around Submit, yet the job's ended event
				// later still reaches it, so the context is taken at submission.
				SynchronizationContext.SetSynchronizationContext(context);
				try
				{
					JobManager.Submit(job);
					// Once the gate reports the connection pending, the job is held. Resubmitting
					// the same job, or submitting another job for the same program, throws
					// JobException.
					Assert.True(gate.Connecting.WaitOne(Wait));
					Assert.Throws<JobException>(() => JobManager.Submit(job));
					Assert.Throws<JobException>(() => JobManager.Submit(new Job(program, "run;")));
				}
				finally
				{
					SynchronizationContext.SetSynchronizationContext(old);
				}
			}
			// Disposing the gate released the connection, so the job completes on the default
			// server with a DATA step note in its log and leaves ActiveJobs.
			Assert.True(finished.WaitOne(Wait));
			Assert.Equal(Server.DefaultServerName, job.ServerName);
			Assert.Null(job.Error);
			Assert.Equal(JobStatus.Completed, job.Status);
			Assert.Contains("NOTE: DATA step ended", job.Log);
			Assert.True(context.Posts >= 3, "added, started and ended are posted to the submitting context");
			Assert.DoesNotContain(job, JobManager.ActiveJobs.ToArray());
		}

		[Fact]
		public void AJobOnAnUnknownServerFailsAndIsReported()
		{
			CodeTask program = new CodeTask("Lost", "flow");
			program.Server = "NoSuchServer";
			Job job = new Job(program, "proc print; run;");
			ManualResetEvent finished = WhenFinished(job);
			JobMessageEventArgs reported = null;
			// JobError is static and shared by every job, so the handler keeps only this job's
			// report and is removed in finally.
			EventHandler<JobMessageEventArgs> onError = (s, e) => { if (e.Job == job) reported = e; };
			JobManager.JobError += onError;
			try
			{
				JobManager.Submit(job);
				Assert.True(finished.WaitOne(Wait));
			}
			finally
			{
				JobManager.JobError -= onError;
			}
			// On the unknown server, Error holds a JobException, no log is made, and JobError
			// reports a Workspace message that names the server.
			Assert.IsType<JobException>(job.Error);
			Assert.Null(job.Log);
			Assert.Equal(JobStatus.Failed, job.Status);
			Assert.NotNull(reported);
			Assert.Equal(MessageSource.Workspace, reported.MessageSource);
			Assert.Contains("NoSuchServer", reported.Message);
		}

		[Fact]
		public void AJobIsAddedBeforeItCanBeRemoved()
		{
			CodeTask program = new CodeTask("Quick", "flow");
			program.Server = "NoSuchServer";
			Job job = new Job(program, "run;");
			ManualResetEvent removed = new ManualResetEvent(false);
			// removedFirst turns true only if JobRemoved arrives while the JobAdded handler is
			// still waiting, for up to a second; false shows that removal waits for the added
			// handlers.
			bool removedFirst = false;
			EventHandler<JobQueueEventArgs> onRemoved = (s, e) => { if (e.Job == job) removed.Set(); };
			// Raised at once (no context): the job, which fails at once, must not end before this handler has run.
			EventHandler<JobQueueEventArgs> onAdded = (s, e) => { if (e.Job == job) removedFirst = removed.WaitOne(1000); };
			JobManager.JobRemoved += onRemoved;
			JobManager.JobAdded += onAdded;
			try
			{
				WithoutContext(() => JobManager.Submit(job));
				Assert.True(removed.WaitOne(Wait));
			}
			finally
			{
				JobManager.JobRemoved -= onRemoved;
				JobManager.JobAdded -= onAdded;
			}
			Assert.False(removedFirst);
		}

		[Fact]
		public void AQueuedJobIsDroppedOnCancelWhileTheRunningOneGoesOn()
		{
			WithoutContext(delegate
			{
				// The gate is disposed in the finally below, so a failed assert still releases the
				// held connection.
				ServerGate gate = new ServerGate();
				Server server = gate.Server;
				using (TaskStatusView view = new TaskStatusView())
				{
					// Creating a control installs the WinForms context; these jobs come from a thread without one.
					SynchronizationContext.SetSynchronizationContext(null);
					try
					{
						WorkspaceJob running = new WorkspaceJob(server.Name, "proc a; run;", "Running job");
						WorkspaceJob queued = new WorkspaceJob(server.Name, "proc b; run;", "Queued job");
						ManualResetEvent runningEnded = WhenFinished(running);
						ManualResetEvent queuedEnded = WhenFinished(queued);
						JobManager.Submit(running);
						Assert.True(gate.Connecting.WaitOne(Wait));
						JobManager.Submit(queued);
						// While the first job is held, the task status view lists both jobs by
						// title, in submission order.
						Assert.Equal(new List<string> { "Running job", "Queued job" }, view.ActiveItems);

						// Cancelling the queued job ends it as Cancelled with no log, while the
						// held job stays listed.
						queued.BeginCancel();
						Assert.True(queuedEnded.WaitOne(Wait));
						Assert.True(queued.IsCancelled);
						Assert.Equal(JobStatus.Cancelled, queued.Status);
						Assert.Null(queued.Log);
						Assert.Equal(new List<string> { "Running job" }, view.ActiveItems);

						// Releasing the gate lets the first job connect and complete, after which
						// the view is empty.
						gate.Release();
						Assert.True(runningEnded.WaitOne(Wait));
						Assert.Equal(JobStatus.Completed, running.Status);
						Assert.Contains("PROCEDURE A", running.Log);
						Assert.Empty(view.ActiveItems);
					}
					finally
					{
						gate.Dispose();
					}
				}
			});
		}

		[Fact]
		public void SessionStartCodeRunsOnlyWhenAHandlerGivesIt()
		{
			WithoutContext(delegate
			{
				List<Job> added = new List<Job>();
				EventHandler<JobQueueEventArgs> onAdded = (s, e) => { lock (added) { added.Add(e.Job); } };
				string code = null;
				EventHandler<WorkspaceServerInitializationEventArgs> init = (s, e) => e.InitializationCode = code;
				JobManager.JobAdded += onAdded;
				JobManager.WorkspaceServerInitializing += init;
				try
				{
					// A handler that leaves the code null queues no job.
					JobManager.InitWorkspaceSession(Server.DefaultServerName);
					Assert.Empty(added);

					code = "%let started=1;";
					// A non-empty code queues a WorkspaceJob whose log echoes that code.
					JobManager.InitWorkspaceSession(Server.DefaultServerName);
					Job job = added[0];
					Assert.IsType<WorkspaceJob>(job);
					// SpinUntil returns false on timeout without failing, so the log check below
					// is what fails a job that does not complete.
					SpinWait.SpinUntil(() => job.Status == JobStatus.Completed, Wait);
					Assert.Contains("%let started=1;", job.Log);
				}
				finally
				{
					JobManager.JobAdded -= onAdded;
					JobManager.WorkspaceServerInitializing -= init;
				}
			});
		}
	}
}
