// Stand-in for the maker's GARRETRA.Shared library: ParameterHelper, asking the user for the values of parameters before a run.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements;
using GARRETRA.SharedPrompting;

namespace GARRETRA.Shared.Parameters
{
	/// <summary>
	/// Asks the user for the values of the project parameters that code refers to.
	/// </summary>
	public static class ParameterHelper
	{
		/// <summary>
		/// Shows one box per project parameter named in <paramref name="names"/> (names that are not project parameters are
		/// left to the code) and stores the values; false when the user cancels.
		/// </summary>
		public static bool ResolveParameters(StringCollection names, ProjectParameters parameters, List<ISupportPromptValues> promptElements,
			IWin32Window owner, bool projectContext)
		{
			List<ParameterWrapper> asked = new List<ParameterWrapper>();
			foreach (string name in names)
			{
				ParameterWrapper p = parameters == null ? null : parameters.Parameter(name);
				if (p != null && !asked.Contains(p))
				{
					asked.Add(p);
				}
			}
			if (asked.Count == 0)
			{
				return true;
			}
			using (Form form = new Form())
			{
				form.Text = projectContext ? "Project Parameters" : "Parameters";
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.StartPosition = FormStartPosition.CenterParent;
				form.MinimizeBox = form.MaximizeBox = form.ShowInTaskbar = false;
				form.AutoSize = true;
				form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
				TableLayoutPanel grid = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
				List<TextBox> boxes = new List<TextBox>();
				foreach (ParameterWrapper p in asked)
				{
					grid.Controls.Add(new Label { Text = p.Prompt + ":", AutoSize = true, Anchor = AnchorStyles.Left });
					TextBox box = new TextBox { Text = p.Value, Width = 240 };
					grid.Controls.Add(box);
					boxes.Add(box);
				}
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
				Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
				FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
				buttons.Controls.AddRange(new Control[] { cancel, ok });
				grid.Controls.Add(buttons);
				grid.SetColumnSpan(buttons, 2);
				form.Controls.Add(grid);
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				if (form.ShowDialog(owner) != DialogResult.OK)
				{
					return false;
				}
				for (int i = 0; i < asked.Count; i++)
				{
					asked[i].Value = boxes[i].Text;
				}
				return true;
			}
		}
	}
}
