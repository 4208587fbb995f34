// Stand-in for the maker's code analyzer (GARRETRA.Tasks.GARRETRACodeAnalyzer): the window that analyses a program into
// its steps. The stand-in lists the steps it finds; it does not build a process flow from them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements;

namespace GARRETRA.Tasks.GARRETRACodeAnalyzer
{
	/// <summary>
	/// Shows the steps of a program (each DATA or PROC step to its RUN or QUIT). <see cref="NewFlow"/> stays null:
	/// the stand-in makes no process flow.
	/// </summary>
	public class GARRETRACodeAnalysisWindow : Form
	{
		private static readonly Regex s_Step = new Regex(@"^\s*(data|proc)\b[^;]*;", RegexOptions.IgnoreCase | RegexOptions.Multiline);
		private readonly IWin32Window m_Owner;

		/// <summary>Creates the window for the program of <paramref name="task"/>.</summary>
		public GARRETRACodeAnalysisWindow(CodeTask task, IWin32Window owner)
			: this(task, owner, "Analyze Program")
		{
		}

		/// <summary>Creates a window titled <paramref name="title"/> listing the steps of the program of <paramref name="task"/>.</summary>
		protected GARRETRACodeAnalysisWindow(CodeTask task, IWin32Window owner, string title)
		{
			m_Owner = owner;
			Text = title + " - " + task.Label;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			Size = new Size(520, 360);
			ListBox steps = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
			foreach (Match m in s_Step.Matches(task.Text ?? string.Empty))
			{
				steps.Items.Add(m.Value.Trim());
			}
			if (steps.Items.Count == 0)
			{
				steps.Items.Add("(no DATA or PROC step found)");
			}
			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
			Button close = new Button { Text = "Close", DialogResult = System.Windows.Forms.DialogResult.Cancel };
			buttons.Controls.Add(close);
			Controls.AddRange(new Control[] { steps, buttons, new Label { Text = "Steps found in the program:", Dock = DockStyle.Top } });
			CancelButton = close;
		}

		/// <summary>The process flow made from the program; null (the stand-in makes none).</summary>
		public Element NewFlow { get; protected set; }

		/// <summary>True when the user accepted a result, false when the window was closed without one.</summary>
		public new bool? DialogResult { get; private set; }

		/// <summary>Shows the window modally over its owner.</summary>
		public new bool? ShowDialog()
		{
			DialogResult = base.ShowDialog(m_Owner) == System.Windows.Forms.DialogResult.OK;
			return DialogResult;
		}
	}
}
