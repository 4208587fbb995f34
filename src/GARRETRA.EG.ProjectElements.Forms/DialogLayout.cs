using System;
using System.Drawing;
using System.Windows.Forms;

namespace GARRETRA.EG.ProjectElements.Forms
{
	/// <summary>Builds the plain layout the dialogs of this namespace share: a grid of labelled rows and a row of buttons at the bottom.</summary>
	internal static class DialogLayout
	{
		/// <summary>Makes the form a fixed dialog of the given client size.</summary>
		internal static void InitDialog(Form form, string title, int width, int height)
		{
			form.Text = title;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.MinimizeBox = false;
			form.MaximizeBox = false;
			form.ShowInTaskbar = false;
			form.StartPosition = FormStartPosition.CenterParent;
			form.ClientSize = new Size(width, height);
			form.Padding = new Padding(8);
		}

		/// <summary>Adds a two-column grid filling the form; the second column takes the free width.</summary>
		internal static TableLayoutPanel AddGrid(Control parent)
		{
			TableLayoutPanel grid = new TableLayoutPanel();
			grid.Dock = DockStyle.Fill;
			grid.ColumnCount = 2;
			grid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			parent.Controls.Add(grid);
			grid.BringToFront();
			return grid;
		}

		/// <summary>Adds a row to the grid: a label (none when <paramref name="label"/> is null, then the control spans both columns) and the control.</summary>
		internal static T AddRow<T>(TableLayoutPanel grid, string label, T control, bool fill) where T : Control
		{
			int row = grid.RowCount++;
			grid.RowStyles.Add(fill ? new RowStyle(SizeType.Percent, 100F) : new RowStyle(SizeType.AutoSize));
			control.Dock = fill ? DockStyle.Fill : DockStyle.Top;
			if (label == null)
			{
				grid.Controls.Add(control, 0, row);
				grid.SetColumnSpan(control, 2);
			}
			else
			{
				Label caption = new Label();
				caption.Text = label;
				caption.AutoSize = true;
				caption.Anchor = AnchorStyles.Left | AnchorStyles.Top;
				caption.Margin = new Padding(3, 6, 3, 3);
				grid.Controls.Add(caption, 0, row);
				grid.Controls.Add(control, 1, row);
			}
			return control;
		}

		/// <summary>Adds the row of buttons at the bottom of the form; buttons added later stand left of the earlier ones.</summary>
		internal static FlowLayoutPanel AddButtonRow(Control parent)
		{
			FlowLayoutPanel row = new FlowLayoutPanel();
			row.Dock = DockStyle.Bottom;
			row.FlowDirection = FlowDirection.RightToLeft;
			row.AutoSize = true;
			parent.Controls.Add(row);
			return row;
		}

		/// <summary>Adds a button closing the dialog with <paramref name="result"/> (DialogResult.None: it does not close it).</summary>
		internal static Button AddButton(FlowLayoutPanel row, string text, DialogResult result)
		{
			Button button = new Button();
			button.Text = text;
			button.DialogResult = result;
			button.AutoSize = true;
			button.MinimumSize = new Size(80, 0);
			row.Controls.Add(button);
			return button;
		}
	}
}
