using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using GARRETRA.EG.JobManagement.Results;
using log4net;

namespace GARRETRA.EG.JobManagement
{
	/// <summary>
	/// Runs jobs one after another on a worker thread, keeps the list of active (queued or running) jobs and
	/// tells about them. Each event about a job is raised on the context of the thread that submitted it.
	/// </summary>
	public static class JobManager
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(JobManager));
		private static readonly object s_Lock = new object();
		private static readonly LinkedList<Job> s_Queue = new LinkedList<Job>();
		private static readonly ArrayList s_Active = new ArrayList();
		private static Thread s_Worker;

		/// <summary>Raised when a job has been submitted.</summary>
		public static event EventHandler<JobQueueEventArgs> JobAdded;

		/// <summary>Raised when a job starts running and when it ends.</summary>
		public static event EventHandler<JobQueueEventArgs> JobStatusChanged;

		/// <summary>Raised when a job has ended and left the active jobs.</summary>
		public static event EventHandler<JobQueueEventArgs> JobRemoved;

		/// <summary>Raised when a job could not run.</summary>
		public static event EventHandler<JobMessageEventArgs> JobError;

		/// <summary>Raised when a server session starts, to get the code to run in it first.</summary>
		public static event EventHandler<WorkspaceServerInitializationEventArgs> WorkspaceServerInitializing;

		/// <summary>Raised before a result of a job is downloaded from its server: a handler may cancel a large one.</summary>
		public static event EventHandler<CancelDownloadEventArgs> AllowResultDownload;

		/// <summary>Asks the <see cref="AllowResultDownload"/> handlers whether a result of that size may be downloaded.</summary>
		public static bool AllowDownload(long totalBytes)
		{
			CancelDownloadEventArgs args = new CancelDownloadEventArgs(totalBytes);
			AllowResultDownload?.Invoke(null, args);
			return !args.Cancel;
		}

		/// <summary>The queued and running jobs (a copy).</summary>
		public static ArrayList ActiveJobs
		{
			get { lock (s_Lock) { return new ArrayList(s_Active); } }
		}

		/// <summary>The number of queued and running jobs.</summary>
		public static int ActiveJobCount
		{
			get { lock (s_Lock) { return s_Active.Count; } }
		}

		/// <summary>
		/// Queues <paramref name="job"/>; it runs when the jobs before it have ended.
		/// </summary>
		/// <exception cref="JobException">The job was submitted already, or its element is running.</exception>
		public static void Submit(Job job)
		{
			Enqueue(job, false);
		}

		/// <summary>
		/// Asks the <see cref="WorkspaceServerInitializing"/> handlers for the code to run when the session on
		/// <paramref name="serverName"/> starts, and runs it before any other job.
		/// </summary>
		public static void InitWorkspaceSession(string serverName)
		{
			WorkspaceServerInitializationEventArgs args = new WorkspaceServerInitializationEventArgs(serverName);
			EventHandler<WorkspaceServerInitializationEventArgs> handler = WorkspaceServerInitializing;
			if (handler != null)
			{
				handler(null, args);
			}
			if (string.IsNullOrEmpty(args.InitializationCode))
			{
				return;
			}
			WorkspaceJob job = new WorkspaceJob(serverName, args.InitializationCode, "Initialize " + serverName);
			if (Thread.CurrentThread == s_Worker)
			{
				// The session was opened by the running job: its start code runs now, before that job's code.
				job.Queue();
				lock (s_Lock)
				{
					s_Active.Add(job);
				}
				job.Post(delegate { Raise(JobAdded, job); });
				Run(job);
			}
			else
			{
				Enqueue(job, true);
			}
		}

		/// <summary>Drops a queued job, or leaves a running one to end marked cancelled.</summary>
		internal static void Cancel(Job job)
		{
			bool dropped;
			lock (s_Lock)
			{
				dropped = s_Queue.Remove(job);
			}
			if (dropped)
			{
				End(job);
			}
		}

		private static void Enqueue(Job job, bool first)
		{
			if (job == null)
			{
				throw new ArgumentNullException("job");
			}
			lock (s_Lock)
			{
				if (s_Active.Contains(job))
				{
					throw new JobException(string.Format("{0} was submitted already.", job.Label));
				}
				foreach (Job active in s_Active)
				{
					if (job.Element != null && active.Element == job.Element)
					{
						throw new JobException(string.Format("{0} is running already.", job.Label));
					}
				}
				job.Queue();
				s_Active.Add(job);
				if (first)
				{
					s_Queue.AddFirst(job);
				}
				else
				{
					s_Queue.AddLast(job);
				}
				if (s_Worker == null)
				{
					s_Worker = new Thread(Work) { IsBackground = true, Name = "JobManager" };
					s_Worker.Start();
				}
				// Posted before the worker can take the job, so that JobAdded comes before its JobRemoved.
				job.Post(delegate { Raise(JobAdded, job); });
				Monitor.Pulse(s_Lock);
			}
		}

		private static void Work()
		{
			while (true)
			{
				Job job;
				lock (s_Lock)
				{
					while (s_Queue.Count == 0)
					{
						Monitor.Wait(s_Lock);
					}
					job = s_Queue.First.Value;
					s_Queue.RemoveFirst();
				}
				try
				{
					Run(job);
				}
				catch (Exception e)
				{
					_logger.Error("Work() - a job event handler failed", e);
				}
			}
		}

		private static void Run(Job job)
		{
			if (!job.IsCancelled)
			{
				job.Status = JobStatus.Running;
				job.StartTime = DateTime.Now;
				job.Post(delegate { Raise(JobStatusChanged, job); });
				job.Execute();
			}
			End(job);
		}

		private static void End(Job job)
		{
			job.EndTime = DateTime.Now;
			job.Status = job.IsCancelled ? JobStatus.Cancelled : job.Error != null ? JobStatus.Failed : JobStatus.Completed;
			lock (s_Lock)
			{
				s_Active.Remove(job);
			}
			if (job.Error != null)
			{
				_logger.Warn(string.Format("Job {0} on {1} failed", job.Label, job.ServerName), job.Error);
			}
			job.Post(delegate
			{
				EventHandler<JobMessageEventArgs> error = JobError;
				if (job.Error != null && error != null)
				{
					error(null, new JobMessageEventArgs(job, job.Error.Message, MessageSource.Workspace));
				}
				Raise(JobStatusChanged, job);
				job.OnFinished();
				Raise(JobRemoved, job);
			});
		}

		private static void Raise(EventHandler<JobQueueEventArgs> handler, Job job)
		{
			if (handler != null)
			{
				handler(null, new JobQueueEventArgs(job));
			}
		}
	}
}
