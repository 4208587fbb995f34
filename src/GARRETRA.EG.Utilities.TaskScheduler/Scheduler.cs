using System;
using System.Windows.Forms;
using SystemTaskScheduler;

namespace GARRETRA.EG.Utilities.TaskScheduler
{
	/// <summary>
	/// Schedules the running of projects and flows with the system's task scheduler: a task per schedule,
	/// named by the caller, whose command runs the project's script, and whose triggers the user sets in the
	/// scheduler's property sheet. A task without triggers is defined but not scheduled.
	/// </summary>
	public static class Scheduler
	{
		/// <summary>
		/// Makes sure the scheduler service runs, starting it when it is stopped.
		/// </summary>
		/// <exception cref="SchedulerException">The service is paused (SERVICE_PAUSED) or cannot be started (SERVICE_STOPPED).</exception>
		public static void StartSchedulerService()
		{
			switch (TaskService.State)
			{
				case ServiceState.Paused:
					throw new SchedulerException("The task scheduler service is paused.", Service_Status.SERVICE_PAUSED, null);
				case ServiceState.Stopped:
					try
					{
						TaskService.Start();
					}
					catch (Exception e)
					{
						throw new SchedulerException("The task scheduler service cannot be started: " + e.Message, Service_Status.SERVICE_STOPPED, e);
					}
					break;
			}
		}

		/// <summary>Whether the scheduler holds a task named <paramref name="taskName"/>.</summary>
		public static bool TaskExists(string taskName)
		{
			return TaskService.GetTask(taskName) != null;
		}

		/// <summary>
		/// Defines (or redefines) the task <paramref name="taskName"/> to run <paramref name="command"/>; its triggers are kept.
		/// </summary>
		public static void CreateTask(string taskName, string command, string arguments)
		{
			StartSchedulerService();
			ScheduledTask task = TaskService.GetTask(taskName) ?? new ScheduledTask(taskName, command, arguments);
			task.Command = command;
			task.Arguments = arguments ?? string.Empty;
			TaskService.SaveTask(task);
		}

		/// <summary>
		/// Shows the scheduler's property sheet of the task, over the window <paramref name="owner"/>.
		/// </summary>
		/// <returns>True when the user saved it.</returns>
		/// <exception cref="ArgumentException">There is no such task.</exception>
		public static bool EditTask(IntPtr owner, string taskName)
		{
			StartSchedulerService();
			ScheduledTask task = TaskService.GetTask(taskName);
			if (task == null)
			{
				throw new ArgumentException(string.Format("The task scheduler holds no task named {0}.", taskName), "taskName");
			}
			return TaskService.EditTask(Control.FromHandle(owner), task);
		}

		/// <summary>When the task runs (empty when it does not exist or is not scheduled).</summary>
		public static string[] GetTriggers(string taskName)
		{
			ScheduledTask task = TaskService.GetTask(taskName);
			return task == null ? new string[0] : task.Triggers.ToArray();
		}

		/// <summary>Removes the task; false when there was none.</summary>
		public static bool DeleteTask(string taskName)
		{
			StartSchedulerService();
			return TaskService.DeleteTask(taskName);
		}
	}
}
