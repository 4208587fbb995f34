using System;

namespace GARRETRA.EG.Utilities.TaskScheduler
{
	public class SchedulerException : Exception
	{
	}
}
