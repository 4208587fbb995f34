/*
 * Runs against the Windows Task Scheduler under a unique task name, deleting the task in finally
 * so a failed assertion leaves no task behind.
 */
using System;
using GARRETRA.EG.Utilities.TaskScheduler;
using SystemTaskScheduler;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.Utilities
{
	public class SchedulerTests
	{
		[Fact]
		public void RedefiningATaskKeepsItsTriggersAndDeletingForgetsIt()
		{
			string name = "JalraLin test " + Guid.NewGuid().ToString("N");
			Scheduler.StartSchedulerService();
			Assert.False(Scheduler.TaskExists(name));
			// Editing a task that does not exist throws ArgumentException.
			Assert.Throws<ArgumentException>(() => Scheduler.EditTask(IntPtr.Zero, name));
			try
			{
				Scheduler.CreateTask(name, "cscript.exe", "old.vbs");
				Assert.Empty(Scheduler.GetTriggers(name));
				ScheduledTask task = TaskService.GetTask(name);
				task.Triggers.Add("Daily 2030-01-01 08:00");
				TaskService.SaveTask(task);

				// Creating the task again under the same name replaces its arguments but keeps the
				// trigger added through TaskService.
				Scheduler.CreateTask(name, "cscript.exe", "new.vbs");
				Assert.Equal(new[] { "Daily 2030-01-01 08:00" }, Scheduler.GetTriggers(name));
				Assert.Equal("new.vbs", TaskService.GetTask(name).Arguments);
			}
			finally
			{
				Assert.True(Scheduler.DeleteTask(name));
			}
			Assert.False(Scheduler.TaskExists(name));
			Assert.Empty(Scheduler.GetTriggers(name));
			// A second delete returns false, and a missing task has an empty trigger list.
			Assert.False(Scheduler.DeleteTask(name));
		}
	}
}
