using System;

namespace GARRETRA.EG.JobManagement
{
	/// <summary>
	/// A job added to, changed in or removed from the job manager's list.
	/// </summary>
	public class JobQueueEventArgs : EventArgs
	{
		/// <summary>Creates the arguments.</summary>
		public JobQueueEventArgs(Job job)
		{
			Job = job;
		}

		/// <summary>The job.</summary>
		public Job Job { get; private set; }
	}
}
