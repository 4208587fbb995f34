using System;

namespace GARRETRA.EG.JobManagement
{
	/// <summary>
	/// A message about a job (an error that stopped it) and where it came from.
	/// </summary>
	public class JobMessageEventArgs : EventArgs
	{
		/// <summary>Creates the arguments.</summary>
		public JobMessageEventArgs(Job job, string message, MessageSource messageSource)
		{
			Job = job;
			Message = message;
			MessageSource = messageSource;
		}

		/// <summary>The job.</summary>
		public Job Job { get; private set; }

		/// <summary>The message text.</summary>
		public string Message { get; private set; }

		/// <summary>Where the message came from.</summary>
		public MessageSource MessageSource { get; private set; }
	}
}
