using System;

namespace GARRETRA.EG.Utilities.TaskScheduler
{
	public enum Service_Status
	{
		SERVICE_PAUSED
	}
}
