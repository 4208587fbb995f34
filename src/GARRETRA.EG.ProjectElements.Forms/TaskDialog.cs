using System;
using System.Windows.Forms;
using GARRETRA.Shared.AddIns;

namespace GARRETRA.EG.ProjectElements.Forms
{
	/// <summary>
	/// The settings dialog of a task: rows of settings, then Run, Save and Cancel, answered as a ShowResult
	/// (Run, CloseAndRemove, Canceled). Run and Save first check the settings; Run also asks the application
	/// whether the task may close now (e.g. whether its results may be replaced).
	/// </summary>
	internal class TaskDialog : Form
	{
		private readonly SubmitableElement m_Task;
		private readonly TableLayoutPanel m_Grid;

		/// <summary>Creates the dialog of <paramref name="task"/>.</summary>
		internal TaskDialog(SubmitableElement task, string title, int width, int height)
		{
			m_Task = task;
			DialogLayout.InitDialog(this, title, width, height);
			m_Grid = DialogLayout.AddGrid(this);
			FlowLayoutPanel buttons = DialogLayout.AddButtonRow(this);
			CancelButton = DialogLayout.AddButton(buttons, "Cancel", DialogResult.Cancel);
			DialogLayout.AddButton(buttons, "&Save", DialogResult.None).Click += delegate { Finish(ShowResult.CloseAndRemove); };
			Button run = DialogLayout.AddButton(buttons, "&Run", DialogResult.None);
			run.Click += delegate { Finish(ShowResult.Run); };
			AcceptButton = run;
		}

		/// <summary>The grid the settings rows go into.</summary>
		internal TableLayoutPanel Grid
		{
			get { return m_Grid; }
		}

		/// <summary>Checks the settings and writes them into the task; returns an error message, or null when they were applied.</summary>
		internal Func<string> ApplySettings { get; set; }

		/// <summary>Asked before the dialog closes with Run; null to close without asking.</summary>
		internal CanICloseNow CanICloseNowCallback { get; set; }

		/// <summary>How the dialog was closed.</summary>
		internal ShowResult Result { get; private set; } = ShowResult.Canceled;

		/// <summary>Shows the dialog and returns how the user closed it.</summary>
		internal ShowResult ShowTask(IWin32Window owner)
		{
			Result = ShowResult.Canceled;
			ShowDialog(owner);
			return Result;
		}

		/// <summary>Applies the settings and closes with <paramref name="result"/>; false (the dialog stays) when they are wrong or the run is refused.</summary>
		internal bool Finish(ShowResult result)
		{
			string error = ApplySettings == null ? null : ApplySettings();
			if (error != null)
			{
				MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			if (result == ShowResult.Run && CanICloseNowCallback != null && !CanICloseNowCallback(m_Task, this))
			{
				return false;
			}
			Result = result;
			DialogResult = DialogResult.OK;
			return true;
		}
	}
}
