using System.Drawing;
using System.Windows.Forms;
using GARRETRA.EG.JobManagement;

namespace GARRETRA.EG.JalraLin.Forms
{
	/// <summary>
	/// Lists the running and queued jobs and stops those the user checks (Job.BeginCancel: a queued job
	/// is dropped, a running one is cancelled).
	/// </summary>
	public class StopJobForm : Form
	{
		private readonly CheckedListBox m_Jobs = new CheckedListBox();

		/// <summary>Builds the form with the jobs active now, all checked.</summary>
		public StopJobForm()
		{
			Text = "Stop";
			ClientSize = new Size(360, 260);
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			m_Jobs.Dock = DockStyle.Fill;
			m_Jobs.CheckOnClick = true;
			m_Jobs.DisplayMember = "Label";
			foreach (Job job in JobManager.ActiveJobs.ToArray())
			{
				m_Jobs.Items.Add(job, true);
			}
			Controls.Add(m_Jobs);
			Controls.Add(DialogButtons.Create(this, "Stop"));
		}

		/// <summary>Stops the checked jobs when the form closes with Stop.</summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				foreach (Job job in m_Jobs.CheckedItems)
				{
					job.BeginCancel();
				}
			}
			base.OnFormClosed(e);
		}
	}
}
