using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements.Services;
using GARRETRA.EG.SDS.Model;
using GARRETRA.EG.SDS.Model.Proxies;
using GARRETRA.Shared.AddIns;

namespace GARRETRA.EG.Controls
{
	/// <summary>
	/// The tasks the program offers, grouped by category. Opening one (double-click or Enter)
	/// raises TaskClicked, on which the host starts the task.
	/// </summary>
	public class TaskListView : UserControl
	{
		/// <summary>
		/// A task of the program's own (a standard data task) offered in the list.
		/// </summary>
		public class StandardTaskEntry
		{
			/// <summary>
			/// Creates an entry.
			/// </summary>
			public StandardTaskEntry(Guid taskGuid, string name, string category, Icon icon, bool isWizard)
			{
				this.TaskGuid = taskGuid;
				this.Name = name;
				this.Category = category;
				this.Icon = icon;
				this.IsWizard = isWizard;
			}

			/// <summary>The task's CLSID.</summary>
			public Guid TaskGuid { get; private set; }

			/// <summary>The task's name.</summary>
			public string Name { get; private set; }

			/// <summary>The group the task is listed in.</summary>
			public string Category { get; private set; }

			/// <summary>The task's icon (may be null).</summary>
			public Icon Icon { get; private set; }

			/// <summary>True when the task opens in its wizard view.</summary>
			public bool IsWizard { get; private set; }
		}

		/// <summary>
		/// The format of a dragged task's data (TaskDragDropUtils' text).
		/// </summary>
		internal const string DragFormat = "TaskDragDrop";

		private readonly ListView m_List = new ListView();

		/// <summary>
		/// Creates an empty list.
		/// </summary>
		public TaskListView()
		{
			this.StandardTasks = new List<StandardTaskEntry>();
			this.m_List.Dock = DockStyle.Fill;
			this.m_List.View = View.Details;
			this.m_List.HeaderStyle = ColumnHeaderStyle.None;
			this.m_List.MultiSelect = false;
			this.m_List.FullRowSelect = true;
			this.m_List.Columns.Add("Task", -2);
			this.m_List.SmallImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
			this.m_List.ItemActivate += this.OnItemActivate;
			this.m_List.ItemDrag += this.OnItemDrag;
			this.m_List.Resize += (s, e) => this.m_List.Columns[0].Width = Math.Max(50, this.m_List.ClientSize.Width - 4);
			this.Controls.Add(this.m_List);
		}

		/// <summary>
		/// Raised when the user opens a task.
		/// </summary>
		public event EventHandler<TaskViewEventArgs> TaskClicked;

		/// <summary>
		/// The standard tasks AddTasks lists (those the host authorized).
		/// </summary>
		public IList<StandardTaskEntry> StandardTasks { get; set; }

		/// <summary>
		/// Lays the list out from right to left.
		/// </summary>
		public bool Mirrored
		{
			get { return this.m_List.RightToLeftLayout; }
			set
			{
				this.m_List.RightToLeft = value ? RightToLeft.Yes : RightToLeft.No;
				this.m_List.RightToLeftLayout = value;
			}
		}

		/// <summary>
		/// Empties the list.
		/// </summary>
		public void Clear()
		{
			this.m_List.Items.Clear();
			this.m_List.Groups.Clear();
			this.m_List.SmallImageList.Images.Clear();
		}

		/// <summary>
		/// Lists, grouped by category and sorted by name, the standard tasks the user's roles allow:
		/// a task whose CLSID the repository defines as an action needs that action granted, and a
		/// custom add-in task also needs the custom-tasks action.
		/// </summary>
		public void AddTasks(AddInRegistry registry, Broker broker)
		{
			this.Clear();
			List<StandardTaskEntry> tasks = new List<StandardTaskEntry>();
			Collection actions = broker == null ? new Collection() : broker.Root.Actions;
			foreach (StandardTaskEntry entry in this.StandardTasks)
			{
				string clsid = entry.TaskGuid.ToString("B").ToUpperInvariant();
				ISASAddInElementInfo info = registry == null ? null : registry.ElementInfo(clsid);
				bool custom = info != null && !info.StandardCategory;
				if (IsGranted(actions, clsid) && (!custom || IsGranted(actions, ActionProxy.CustomTasksID)))
				{
					tasks.Add(entry);
				}
			}
			tasks.Sort((a, b) => string.Compare(a.Category + "\n" + a.Name, b.Category + "\n" + b.Name, StringComparison.CurrentCultureIgnoreCase));
			this.m_List.BeginUpdate();
			foreach (StandardTaskEntry entry in tasks)
			{
				string category = string.IsNullOrEmpty(entry.Category) ? "Tasks" : entry.Category;
				ListViewGroup group = this.m_List.Groups[category] ?? this.m_List.Groups.Add(category, category);
				ListViewItem item = new ListViewItem(entry.Name, group) { Tag = entry };
				if (entry.Icon != null)
				{
					this.m_List.SmallImageList.Images.Add(entry.Icon);
					item.ImageIndex = this.m_List.SmallImageList.Images.Count - 1;
				}
				this.m_List.Items.Add(item);
			}
			this.m_List.EndUpdate();
		}

		/// <summary>
		/// The tasks listed, in order.
		/// </summary>
		internal IList<StandardTaskEntry> ListedTasks
		{
			get
			{
				List<StandardTaskEntry> listed = new List<StandardTaskEntry>();
				foreach (ListViewItem item in this.m_List.Items)
					listed.Add((StandardTaskEntry)item.Tag);
				return listed;
			}
		}

		private static bool IsGranted(Collection actions, string id)
		{
			GARRETRA.EG.SDS.Model.Action action = actions.Contains(id) ? actions[id] as GARRETRA.EG.SDS.Model.Action : null;
			return action == null || action.Authorized;
		}

		private void OnItemActivate(object sender, EventArgs e)
		{
			if (this.m_List.SelectedItems.Count == 1)
			{
				this.OpenTask((StandardTaskEntry)this.m_List.SelectedItems[0].Tag);
			}
		}

		private void OnItemDrag(object sender, ItemDragEventArgs e)
		{
			StandardTaskEntry entry = (StandardTaskEntry)((ListViewItem)e.Item).Tag;
			this.m_List.DoDragDrop(new DataObject(DragFormat, TaskDragDropUtils.CreateDragDropXML(entry.TaskGuid, entry.IsWizard, null)), DragDropEffects.Copy);
		}

		/// <summary>
		/// Raises TaskClicked for the entry.
		/// </summary>
		internal void OpenTask(StandardTaskEntry entry)
		{
			EventHandler<TaskViewEventArgs> handler = this.TaskClicked;
			if (handler != null)
			{
				handler(this, new TaskViewEventArgs(entry.TaskGuid, entry.IsWizard, null, string.Empty, string.Empty));
			}
		}
	}
}
