using System;

namespace GARRETRA.EG.Utilities.TaskScheduler
{
	/// <summary>
	/// The states of the system's task scheduler service.
	/// </summary>
	public enum Service_Status
	{
		/// <summary>Not running and could not be started.</summary>
		SERVICE_STOPPED,
		/// <summary>Running.</summary>
		SERVICE_RUNNING,
		/// <summary>Paused: tasks can be defined but do not run until it is resumed.</summary>
		SERVICE_PAUSED
	}
}
