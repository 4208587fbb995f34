using System;

namespace GARRETRA.EG.Utilities.TaskScheduler
{
	public static class Scheduler
	{
	}
}
