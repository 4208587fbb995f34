using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace GARRETRA.EG.JobManagement
{
	/// <summary>
	/// The docked view of the jobs and their states, fed by the <see cref="JobManager"/> events. Ended jobs
	/// stay listed until "Clear Finished"; "Cancel" cancels the selected jobs.
	/// </summary>
	public class TaskStatusView : UserControl
	{
		private readonly ListView m_List = new ListView();
		private readonly Dictionary<Job, ListViewItem> m_Items = new Dictionary<Job, ListViewItem>();

		/// <summary>Creates the view and starts listening to the job manager.</summary>
		public TaskStatusView()
		{
			m_List.Dock = DockStyle.Fill;
			m_List.View = View.Details;
			m_List.FullRowSelect = true;
			m_List.HideSelection = false;
			m_List.Columns.Add("Task", 180);
			m_List.Columns.Add("Server", 90);
			m_List.Columns.Add("Status", 90);
			m_List.Columns.Add("Started", 80);
			m_List.Columns.Add("Ended", 80);
			ContextMenuStrip menu = new ContextMenuStrip();
			menu.Items.Add("Cancel", null, OnCancel);
			menu.Items.Add("Clear Finished", null, OnClearFinished);
			m_List.ContextMenuStrip = menu;
			Controls.Add(m_List);
			JobManager.JobAdded += OnJobAdded;
			JobManager.JobStatusChanged += OnJobChanged;
		}

		/// <summary>Raised when a job is added to or removed from the view.</summary>
		public event EventHandler ItemCountChanged;

		/// <summary>Raised when a listed job changes state.</summary>
		public event EventHandler ItemStatusUpdated;

		/// <summary>The labels of the queued and running jobs, the last one started first.</summary>
		public List<string> ActiveItems
		{
			get
			{
				List<Job> jobs = new List<Job>();
				foreach (Job job in m_Items.Keys)
				{
					if (job.Status == JobStatus.Queued || job.Status == JobStatus.Running)
					{
						jobs.Add(job);
					}
				}
				jobs.Sort((a, b) => Rank(b).CompareTo(Rank(a)));
				return jobs.ConvertAll(j => j.Label);
			}
		}

		/// <summary>Stops listening to the job manager.</summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				JobManager.JobAdded -= OnJobAdded;
				JobManager.JobStatusChanged -= OnJobChanged;
			}
			base.Dispose(disposing);
		}

		private static long Rank(Job job)
		{
			return job.Status == JobStatus.Running ? job.StartTime.Ticks : 0;
		}

		private void OnJobAdded(object sender, JobQueueEventArgs e)
		{
			OnUiThread(delegate
			{
				if (!m_Items.ContainsKey(e.Job))
				{
					ListViewItem item = new ListViewItem(new[] { e.Job.Label, e.Job.ServerName, string.Empty, string.Empty, string.Empty });
					item.Tag = e.Job;
					m_Items[e.Job] = item;
					m_List.Items.Insert(0, item);
					Show(e.Job);
					Raise(ItemCountChanged);
				}
			});
		}

		private void OnJobChanged(object sender, JobQueueEventArgs e)
		{
			OnUiThread(delegate
			{
				if (m_Items.ContainsKey(e.Job))
				{
					Show(e.Job);
					Raise(ItemStatusUpdated);
				}
			});
		}

		private void Show(Job job)
		{
			ListViewItem item = m_Items[job];
			item.SubItems[2].Text = job.Status.ToString();
			item.SubItems[3].Text = job.Status == JobStatus.Queued ? string.Empty : job.StartTime.ToString("T", CultureInfo.CurrentCulture);
			item.SubItems[4].Text = job.Status == JobStatus.Queued || job.Status == JobStatus.Running ? string.Empty : job.EndTime.ToString("T", CultureInfo.CurrentCulture);
			item.ToolTipText = job.Error == null ? null : job.Error.Message;
		}

		private void OnCancel(object sender, EventArgs e)
		{
			foreach (ListViewItem item in m_List.SelectedItems)
			{
				((Job)item.Tag).BeginCancel();
			}
		}

		private void OnClearFinished(object sender, EventArgs e)
		{
			foreach (Job job in new List<Job>(m_Items.Keys))
			{
				if (job.Status != JobStatus.Queued && job.Status != JobStatus.Running)
				{
					m_List.Items.Remove(m_Items[job]);
					m_Items.Remove(job);
				}
			}
			Raise(ItemCountChanged);
		}

		private void OnUiThread(MethodInvoker action)
		{
			if (IsDisposed)
			{
				return;
			}
			if (InvokeRequired)
			{
				BeginInvoke(action);
			}
			else
			{
				action();
			}
		}

		private void Raise(EventHandler handler)
		{
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
