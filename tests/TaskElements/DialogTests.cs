/*
 * Drives four editing dialogs without showing them. Each test builds a small project in memory,
 * sets the dialog's controls or list helpers directly, calls Apply, and checks what was written
 * back to the project element. Controls are found through MainWindow.All, so the tests depend on
 * how many text boxes, check boxes and buttons each dialog creates and in what order. The
 * condition and list dialogs report Apply as a boolean, while the query builder returns an error
 * object that is null on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.EG.ProjectElements.Services;
using GARRETRA.EG.JalraLin.Tests.MainWindowJobs;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.TaskElements
{
	public class DialogTests
	{
		/// <summary>
		/// Writes a one-column, one-row CSV to a uniquely named temp file, wraps it as Data and
		/// registers it in the flow, so query tests have real tables whose Member names can appear
		/// in the generated SQL.
		/// </summary>
		private static Data NewData(ProjectCollection project, ContainerElement flow, string name)
		{
			string path = Path.Combine(Path.GetTempPath(), "tasks-" + Guid.NewGuid().ToString("N") + "-" + name + ".csv");
			File.WriteAllText(path, "x\n1\n");
			Data data = new Data(DecoderFactory.Create(path));
			project.AddData(data, false, flow.ID);
			return data;
		}

		[Fact]
		public void ConditionDialogPutsTheTaskInOrOutOfTheDecision()
		{
			ProjectCollection project = new ProjectCollection();
			CodeTask task = new CodeTask("Program", null) { SubmitString = "run;" };
			project.AddElement(task);
			Decision decision = new Decision(project);
			using (ConditionalProcessingDlg dialog = new ConditionalProcessingDlg(decision, task))
			{
				TextBox condition = MainWindow.All<TextBox>(dialog).Single();
				// An empty condition is refused, and the decision stays without members.
				Assert.False(dialog.Apply());
				Assert.Empty(decision.DecisionElementsList);

				// The padding checks that Apply trims the condition before storing it.
				condition.Text = " &SYSERR = 0 ";
				Assert.True(dialog.Apply());
				Assert.Equal("&SYSERR = 0", dialog.Decision.Condition);
				Assert.Contains(task, decision.DecisionElementsList);

				// Clearing the only check box and applying again takes the task back out of the
				// decision, and Apply still reports success.
				MainWindow.All<CheckBox>(dialog).Single().Checked = false;
				Assert.True(dialog.Apply());
				Assert.Empty(decision.DecisionElementsList);
			}
		}

		[Fact]
		public void OrderedListDialogStoresOrderNameAndHowItClosed()
		{
			ProjectCollection project = new ProjectCollection();
			ContainerElement flow = project.AddContainer(ContainerType.Pfd);
			CodeTask first = new CodeTask("First", flow.ID) { SubmitString = "run;" };
			CodeTask second = new CodeTask("Second", flow.ID) { SubmitString = "run;" };
			project.AddElement(first);
			project.AddElement(second);
			OrderList list = new OrderList("List", flow.ID);
			project.AddElement(list);
			using (OrderedListDialog dialog = new OrderedListDialog(list))
			{
				// Applying before any item is chosen fails.
				Assert.False(dialog.Apply(DialogStates.Normal));
				dialog.Items.Available.SelectedItems.Add(first);
				dialog.Items.Available.SelectedItems.Add(second);
				// After both AddSelected calls Chosen holds First then Second. Selecting index 1
				// and moving it by -1 swaps them, which is why the stored order below is Second,
				// First.
				dialog.Items.AddSelected();
				dialog.Items.AddSelected();
				dialog.Items.Chosen.SelectedIndex = 1;
				dialog.Items.MoveSelected(-1);
				MainWindow.All<TextBox>(dialog).Single().Text = "Nightly";

				// The state passed to Apply is kept in DialogState, so the caller can tell how the
				// dialog closed.
				Assert.True(dialog.Apply(DialogStates.SaveOnly));
				Assert.Equal(DialogStates.SaveOnly, dialog.DialogState);
				Assert.Equal(new List<string> { second.ID, first.ID }, list.ItemIDs);
				Assert.Equal("Nightly", list.Label);
				// GetProcessList follows ItemIDs, so the run order matches the order set in the
				// dialog.
				Assert.Equal(new IRunnable[] { second, first }, list.GetProcessList().Select(p => p.Runnable));
			}
		}

		[Fact]
		public void QueryBuilderWritesSqlOfItsTablesAndReadsItBack()
		{
			ProjectCollection project = new ProjectCollection();
			ContainerElement flow = project.AddContainer(ContainerType.Pfd);
			Data a = NewData(project, flow, "a");
			Data b = NewData(project, flow, "b");
			Query query = new Query("Query", flow.ID, a);
			project.AddElement(query);
			using (QueryBuilder builder = new QueryBuilder(query, null))
			{
				// With joins off, only the query's own input table is offered, even though b sits
				// in the same flow.
				builder.AllowJoinTables = false;
				builder.FillTables();
				Assert.Equal(new object[] { a }, builder.Tables.Available.Items.Cast<object>());

				builder.AllowJoinTables = true;
				builder.FillTables();
				builder.Tables.Available.SelectedItems.Add(b);
				builder.Tables.AddSelected();
				// The boxes are used by position: index 2 is the join condition, 3 the sort and 4
				// the output table. Index 1 holds the column list, which defaults to "*" as the
				// reopened check shows.
				TextBox[] boxes = MainWindow.All<TextBox>(builder).ToArray();
				boxes[2].Text = "t1.x = t2.x";
				boxes[3].Text = "t1.x";
				// A table name with a space is rejected, so Apply returns an error.
				boxes[4].Text = "bad name";
				Assert.NotNull(builder.Apply());
				boxes[4].Text = "WORK.JOINED";
				Assert.Null(builder.Apply());
			}
			// Tables get the aliases t1 and t2 in the order they were added. The join goes into
			// WHERE and the sort into ORDER BY, and the added table also becomes the query's
			// second input.
			Assert.Contains("CREATE TABLE WORK.JOINED AS SELECT * FROM " + a.Member + " t1, " + b.Member + " t2 WHERE t1.x = t2.x ORDER BY t1.x;", query.SubmitString);
			Assert.Equal(2, query.InputData.Count);

			// A new builder on the same query reads the stored settings back into the same boxes.
			using (QueryBuilder reopened = new QueryBuilder(query, null))
			{
				TextBox[] boxes = MainWindow.All<TextBox>(reopened).ToArray();
				Assert.Equal(new[] { "*", "t1.x = t2.x", "t1.x", "WORK.JOINED" }, boxes.Skip(1).Select(t => t.Text));
			}
		}

		[Fact]
		public void TempDataWarningOffersSaveChoicesOnlyInSaveMode()
		{
			ProjectCollection project = new ProjectCollection();
			using (TempDataWarningDlg dialog = new TempDataWarningDlg { Project = project, TempDataList = new List<Data>() })
			{
				// Switching SaveMode rebuilds the buttons: Cancel, No, Yes in save mode, and
				// Cancel, OK otherwise, in that order.
				dialog.SaveMode = true;
				Assert.Equal(new[] { DialogResult.Cancel, DialogResult.No, DialogResult.Yes }, MainWindow.All<Button>(dialog).Select(x => x.DialogResult).ToArray());
				dialog.SaveMode = false;
				Assert.Equal(new[] { DialogResult.Cancel, DialogResult.OK }, MainWindow.All<Button>(dialog).Select(x => x.DialogResult).ToArray());
			}
		}
	}
}
