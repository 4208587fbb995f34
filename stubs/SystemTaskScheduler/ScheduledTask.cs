// Stand-in for a task of the system's task scheduler (Windows Task Scheduler): see TaskService.cs.
using System;
using System.Collections.Generic;

namespace SystemTaskScheduler
{
	/// <summary>
	/// A task of the scheduler: the command it runs and when (its triggers).
	/// </summary>
	public class ScheduledTask
	{
		/// <summary>Creates a task without triggers.</summary>
		public ScheduledTask(string name, string command, string arguments)
		{
			Name = name;
			Command = command;
			Arguments = arguments ?? string.Empty;
			Triggers = new List<string>();
		}

		/// <summary>The task's name.</summary>
		public string Name { get; private set; }

		/// <summary>The program the task starts.</summary>
		public string Command { get; set; }

		/// <summary>The program's arguments.</summary>
		public string Arguments { get; set; }

		/// <summary>When the task runs, e.g. "Daily 2025-01-31 08:00"; none: not scheduled.</summary>
		public List<string> Triggers { get; private set; }
	}
}
