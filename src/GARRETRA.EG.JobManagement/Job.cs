using System;
using System.Threading;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.SDS.Model;

namespace GARRETRA.EG.JobManagement
{
	/// <summary>
	/// Where a job is in its life.
	/// </summary>
	public enum JobStatus
	{
		/// <summary>Waiting its turn.</summary>
		Queued,
		/// <summary>Running on its server.</summary>
		Running,
		/// <summary>Ran to its end.</summary>
		Completed,
		/// <summary>Could not run (no server, connection failed, ...): see <see cref="Job.Error"/>.</summary>
		Failed,
		/// <summary>Cancelled by the user.</summary>
		Cancelled
	}

	/// <summary>
	/// A program sent to a server for an element: <see cref="JobManager.Submit"/> queues it, the job manager's
	/// worker runs it on the server (<c>new Broker().Root.Servers[ServerName]</c>), and <see cref="Finished"/>
	/// is raised once, on the synchronization context of the thread that submitted it.
	/// </summary>
	public class Job
	{
		private SynchronizationContext m_Context;
		private volatile bool m_IsCancelled;

		/// <summary>Creates the job running <paramref name="code"/> for <paramref name="element"/> on its server.</summary>
		public Job(SubmitableElement element, string code)
			: this(element, element == null ? null : element.Server, code, element == null ? null : element.Label)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
		}

		/// <summary>Creates a job on a named server, for an element or none.</summary>
		protected Job(SubmitableElement element, string serverName, string code, string label)
		{
			Element = element;
			ServerName = serverName;
			Code = code ?? string.Empty;
			Label = label ?? string.Empty;
		}

		/// <summary>Raised once when the job has ended (run, failed or cancelled).</summary>
		public event EventHandler Finished;

		/// <summary>The element the job runs for (null for a session job).</summary>
		public SubmitableElement Element { get; private set; }

		/// <summary>The server's name (the element's server when the job was made).</summary>
		public string ServerName { get; private set; }

		/// <summary>The program.</summary>
		public string Code { get; private set; }

		/// <summary>What the job is shown as (the element's label).</summary>
		public string Label { get; private set; }

		/// <summary>The log of the program, once the job has run.</summary>
		public string Log { get; private set; }

		/// <summary>The files the program wrote as its results on the server, once the job has run.</summary>
		public string[] ResultFiles { get; private set; } = new string[0];

		/// <summary>Why the job could not run, or null.</summary>
		public Exception Error { get; private set; }

		/// <summary>Whether the user cancelled the job.</summary>
		public bool IsCancelled
		{
			get { return m_IsCancelled; }
		}

		/// <summary>Where the job is in its life.</summary>
		public JobStatus Status { get; internal set; }

		/// <summary>When the job started running.</summary>
		public DateTime StartTime { get; internal set; }

		/// <summary>When the job ended.</summary>
		public DateTime EndTime { get; internal set; }

		/// <summary>Cancels the job: a queued job is dropped, a running one is marked cancelled.</summary>
		public void BeginCancel()
		{
			m_IsCancelled = true;
			JobManager.Cancel(this);
		}

		/// <summary>Runs the program on the server and keeps its log (on the job manager's worker).</summary>
		internal void Execute()
		{
			try
			{
				Server server = new Broker().Root.Servers[ServerName] as Server;
				if (server == null)
				{
					throw new JobException(string.Format("The server \"{0}\" is not defined.", ServerName));
				}
				string[] resultFiles;
				Log = server.GARRETRAWorkspace().Submit(Code, out resultFiles);
				ResultFiles = resultFiles;
			}
			catch (Exception e)
			{
				Error = e;
			}
		}

		/// <summary>Remembers the context of the submitting thread.</summary>
		internal void Queue()
		{
			m_Context = SynchronizationContext.Current;
			Status = JobStatus.Queued;
		}

		/// <summary>Runs <paramref name="action"/> on the submitting thread's context (directly when there is none).</summary>
		internal void Post(System.Action action)
		{
			if (m_Context == null)
			{
				action();
			}
			else
			{
				m_Context.Post(delegate { action(); }, null);
			}
		}

		internal void OnFinished()
		{
			EventHandler handler = Finished;
			Finished = null;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
