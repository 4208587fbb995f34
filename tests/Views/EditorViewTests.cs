/*
 * Drives EnhancedEditorView over a CodeTask and over a Log, and checks behaviour through the
 * view's public members and its inner RichTextBox. For a program, edits in the box, replacements,
 * formatting and played macros flow back into the task's SubmitString. Selection, collapsing and
 * split panes decide what can run or be edited. For a log, every edit is refused through
 * EditError, while problem navigation, finding, line jumps and appended text all move the
 * selection.
 */
using System;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElementViews;
using GARRETRA.EG.Utilities;
using GARRETRA.EnhancedEditor;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.Views
{
	/// <summary>
	/// The program editor: a program is edited in place and gives its selection to run; logs and
	/// other text are read-only; collapsing, finding, replacing, macros and split panes.
	/// </summary>
	public class EditorViewTests
	{
		/// <summary>
		/// Casts the view's first child to its RichTextBox; once a split style is set that child is
		/// a SplitContainer, so this helper only fits the unsplit view.
		/// </summary>
		private static RichTextBox Box(Control view)
		{
			return (RichTextBox)view.Controls[0];
		}

		[Fact]
		public void EditingAProgramChangesItsCodeAndTheSelectionIsWhatRuns()
		{
			CodeTask task = new CodeTask("Program", string.Empty);
			task.SubmitString = "data a;\r\nx=1;\r\nrun;";
			// Clearing the dirty flag first means the IsDirty check below can pass only because of
			// the replacement.
			task.IsViewDirty = false;
			using (EnhancedEditorView view = new EnhancedEditorView(task))
			{
				int changes = 0;
				view.EditChange += delegate { changes++; };
				Assert.False(view.ReadOnly);
				Assert.True(view.CanRun);
				// Nothing is selected yet, so only the whole program can run.
				Assert.False(view.CanRunSelection);

				view.SelectAll();
				Assert.True(view.CanRunSelection);
				// The submitted text used \r\n, but the selection comes back with the \n breaks
				// the RichTextBox stores.
				Assert.Equal("data a;\nx=1;\nrun;", view.RunSelection);

				// The search "X=1" still matches "x=1", so the replacement ignores case;
				// ReplaceAll returns the number of replacements, here one.
				Assert.Equal(1, view.ReplaceAll("X=1", "x=2"));
				Assert.Equal("data a;\nx=2;\nrun;", task.SubmitString);
				Assert.True(changes > 0);
				Assert.True(view.IsDirty);

				view.FormatCode();
				// Formatting indents the statement between the data line and run by one tab.
				Assert.Equal("data a;\n\tx=2;\nrun;", task.SubmitString);

				// The caret goes to the end of the text so the macro appends after run;.
				Box(view).Select(Box(view).TextLength, 0);
				// Each character is played as a keystroke: \r starts a new line and \b erases the
				// mistyped x, so "prinx\bt;" ends up as "print;".
				view.PlayMacro("\rproc prinx\bt;");
				Assert.EndsWith("run;\nproc print;", task.SubmitString);

				// Collapsed, the program shows its steps' first lines and cannot change or run a selection.
				view.CollapseAll();
				// Each step collapses to its first line plus " ...", so the data step and the proc
				// step give two lines.
				Assert.Equal("data a; ...\nproc print; ...", Box(view).Text);
				Assert.True(Box(view).ReadOnly);
				view.SelectAll();
				Assert.False(view.CanRunSelection);
				view.ExpandAll();
				// Expanding restores the full program, equal to SubmitString, and makes the box
				// editable again.
				Assert.Equal(task.SubmitString, Box(view).Text);
				Assert.False(Box(view).ReadOnly);
			}
		}

		[Fact]
		public void SplitPanesShowAndEditTheSameProgram()
		{
			CodeTask task = new CodeTask("Program", string.Empty);
			task.SubmitString = "proc means; run;";
			using (EnhancedEditorView view = new EnhancedEditorView(task))
			{
				view.SplitStyle = CodeCommandSplitStyle.Stacked;
				SplitContainer split = (SplitContainer)view.Controls[0];
				RichTextBox second = (RichTextBox)split.Panel2.Controls[0];
				Assert.Equal("proc means; run;", second.Text);

				second.Text = "proc print; run;";
				Assert.Equal("proc print; run;", task.SubmitString);
				Assert.Equal("proc print; run;", ((RichTextBox)split.Panel1.Controls[0]).Text);

				view.SplitStyle = CodeCommandSplitStyle.None;
				Assert.IsAssignableFrom<RichTextBox>(view.Controls[0]);
				Assert.Equal("proc print; run;", view.EditorText);
			}
		}

		[Fact]
		public void ALogIsReadOnlyAndItsProblemsCanBeVisited()
		{
			CodeTask task = new CodeTask("Program", string.Empty);
			Log log = new Log("Log", task, false);
			log.Text = "1 data a;\nNOTE: x\nWARNING: w\n2 proc print;\nERROR: e\n3 run;";
			using (EnhancedEditorView view = new EnhancedEditorView(log))
			{
				// Counts refused edits; each one must come from this view and carry the ReadOnly
				// result.
				int refused = 0;
				view.EditError += (sender, e) =>
				{
					Assert.Same(view, sender);
					Assert.Equal(DocumentEditResult.ReadOnly, e.DocumentEditResult);
					refused++;
				};
				Assert.True(view.ReadOnly);
				Assert.False(view.CanRun);
				view.Cut();
				view.Delete();
				view.ClearAll();
				view.Paste();
				// Cut, Delete, ClearAll and Paste are each refused once, and the log text stays
				// unchanged.
				Assert.Equal(4, refused);
				Assert.Equal(log.Text, view.EditorText);

				RichTextBox box = Box(view);
				box.Select(0, 0);
				// From the start, only WARNING and ERROR lines count as problems; the NOTE line is
				// skipped, and a third forward step past the last problem returns false.
				Assert.True(view.GoToProblem(true));
				Assert.Equal("WARNING: w", box.SelectedText);
				Assert.True(view.GoToProblem(true));
				Assert.Equal("ERROR: e", box.SelectedText);
				Assert.False(view.GoToProblem(true));
				Assert.True(view.GoToProblem(false));
				Assert.Equal("WARNING: w", box.SelectedText);

				// FindNext ignores case and selects the found text as it appears in the box.
				Assert.True(view.FindNext("note"));
				Assert.Equal("NOTE", box.SelectedText);
				Assert.True(view.FindNext("NOTE"));
				Assert.Equal(box.Text.IndexOf("NOTE", StringComparison.Ordinal), box.SelectionStart);
				Assert.False(view.FindNext("absent"));
				view.GoToLine(99);
				Assert.Equal(box.GetFirstCharIndexFromLine(5), box.SelectionStart);

				log.Text += "\nNOTE: appended";
				log.OnUpdateView(EventArgs.Empty);
				Assert.EndsWith("NOTE: appended", view.EditorText);
				// After an update, the appended text is shown and the caret moves to the end.
				Assert.Equal(box.TextLength, box.SelectionStart);
			}
		}
	}
}
