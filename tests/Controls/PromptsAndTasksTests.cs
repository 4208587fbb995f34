/*
 * Tests of the prompt manager, the task list view and the status bar. Prompts are saved into a
 * project's parameter collection and checked by name. Values offered for a prompt are drawn from a
 * data table column. The task list orders standard tasks by group and raises TaskClicked for the
 * chosen one, and the status bar falls back to its default message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GARRETRA.EG.Controls;
using GARRETRA.EG.Controls.Parameters;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.SDS.Model;
using GARRETRA.Shared.Parameters;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.Controls
{
	public class PromptsAndTasksTests
	{
		[Fact]
		public void PromptManagerChecksNamesAndReplacesPromptsInPlace()
		{
			ProjectParameters parameters = new ProjectParameters();
			using (MacroManager manager = new MacroManager(parameters, false, null))
			{
				// Save takes the prompt to replace (null for a new one), then the name, the text,
				// the default value, and the flag read back as
				// AutomaticallyIncludeInStoredProcess.
				ParameterWrapper year = manager.Save(null, "Year", "Which year?", "2024", false);
				manager.Save(null, "_region2", null, "North", true);

				// CheckName returns a message for a bad name: a leading digit, a space, 33
				// characters, or a name another prompt holds in any letter case. Passing the
				// prompt itself exempts its own name, while Save throws on a duplicate.
				Assert.NotNull(manager.CheckName("2fast", null));
				Assert.NotNull(manager.CheckName("has space", null));
				Assert.NotNull(manager.CheckName(new string('a', 33), null));
				Assert.NotNull(manager.CheckName("YEAR", null));
				Assert.Null(manager.CheckName("YEAR", year));
				Assert.Throws<ArgumentException>(() => manager.Save(null, "_REGION2", "again", "x", false));

				// Renaming replaces the prompt at its own position: it stays first, the count
				// stays at two, and lookups by name ignore case.
				ParameterWrapper changed = manager.Save(year, "Period", "Which period?", "2025", true);

				Assert.Same(changed, parameters.ParametersCollection[0]);
				Assert.Equal(2, parameters.ParametersCollection.Count);
				Assert.Null(parameters.Parameter("Year"));
				Assert.Equal("2025", parameters.Parameter("period").Value);
				Assert.True(changed.AutomaticallyIncludeInStoredProcess);
			}
		}

		[Fact]
		public void LoadedValuesAreTheDistinctNonEmptyValuesInOrder()
		{
			DataTable table = new DataTable();
			table.Columns.Add("Region");
			table.Columns.Add("Sales", typeof(int));
			// The blank value is dropped and the padded copy merges with the unpadded one, so
			// values are trimmed before they are compared; numbers come back as strings.
			foreach (object[] row in new[] { new object[] { "North", 1 }, new object[] { " ", 2 }, new object[] { "South", 1 }, new object[] { "North ", 3 } })
				table.Rows.Add(row);

			Assert.Equal(new[] { "North", "South" }, MacroManager.DistinctValues(table, table.Columns["Region"]));
			Assert.Equal(new[] { "1", "2", "3" }, MacroManager.DistinctValues(table, table.Columns["Sales"]));
		}

		[Fact]
		public void TaskListGroupsTheStandardTasksAndOpensTheChosenOne()
		{
			Guid query = Guid.NewGuid(), filter = Guid.NewGuid(), append = Guid.NewGuid();
			TaskListView view = new TaskListView();
			view.StandardTasks = new List<TaskListView.StandardTaskEntry>
			{
				new TaskListView.StandardTaskEntry(query, "Query Builder", "Data", null, false),
				new TaskListView.StandardTaskEntry(append, "Append Table", "Data", null, true),
				new TaskListView.StandardTaskEntry(filter, "Filter and Sort", "Basic", null, false)
			};
			List<TaskViewEventArgs> opened = new List<TaskViewEventArgs>();
			view.TaskClicked += (s, e) => opened.Add(e);

			view.AddTasks(null, new Broker());
			IList<TaskListView.StandardTaskEntry> listed = view.ListedTasks;
			// The expected order puts Basic before Data and, within Data, Append Table before
			// Query Builder, so both group and title are sorted by name.
			Assert.Equal(new[] { filter, append, query }, new[] { listed[0].TaskGuid, listed[1].TaskGuid, listed[2].TaskGuid });

			// The last constructor argument of an entry shows up as IsWizard on the event.
			view.OpenTask(listed[1]);
			Assert.Equal(append, opened[0].TaskGuid);
			Assert.True(opened[0].IsWizard);

			view.Clear();
			Assert.Empty(view.ListedTasks);
		}

		[Fact]
		public void StatusBarShowsTheDefaultMessageWhenNoMessageIsSet()
		{
			using (EGStatusBar bar = new EGStatusBar(true))
			{
				// Setting an empty message shows the default again, while MessageText itself stays
				// empty.
				bar.DefaultMessage = "Ready";
				Assert.Equal("Ready", bar.Items[0].Text);
				bar.MessageText = "Opening...";
				Assert.Equal("Opening...", bar.Items[0].Text);
				bar.MessageText = string.Empty;
				Assert.Equal("Ready", bar.Items[0].Text);
				Assert.Equal(string.Empty, bar.MessageText);
			}
		}
	}
}
