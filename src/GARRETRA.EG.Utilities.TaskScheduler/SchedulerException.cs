using System;

namespace GARRETRA.EG.Utilities.TaskScheduler
{
	/// <summary>
	/// The task scheduler service is not available; <see cref="ServiceStatus"/> says in which state it is.
	/// </summary>
	public class SchedulerException : Exception
	{
		/// <summary>Creates the exception.</summary>
		public SchedulerException(string message, Service_Status serviceStatus, Exception innerException)
			: base(message, innerException)
		{
			ServiceStatus = serviceStatus;
		}

		/// <summary>The state of the service.</summary>
		public Service_Status ServiceStatus { get; private set; }
	}
}
