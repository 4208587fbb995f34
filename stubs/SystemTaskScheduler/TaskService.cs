// Stand-in for the system's task scheduler service (the Windows Task Scheduler and its COM interface),
// a host this machine does not have. It keeps the tasks it is given (command and triggers) in the file
// ScheduledTasks.xml of the application data folder, shows a plain property sheet to edit a task's
// triggers, and reports the tasks back. It runs nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using GARRETRA.Shared;

namespace SystemTaskScheduler
{
	/// <summary>
	/// The states of the scheduler service.
	/// </summary>
	public enum ServiceState
	{
		/// <summary>Not started.</summary>
		Stopped,
		/// <summary>Running.</summary>
		Running,
		/// <summary>Paused by an administrator.</summary>
		Paused
	}

	/// <summary>
	/// The scheduler service: its state and its tasks.
	/// </summary>
	public static class TaskService
	{
		private static readonly object s_Lock = new object();
		private static ServiceState s_State = ServiceState.Stopped;

		/// <summary>The state of the service.</summary>
		public static ServiceState State
		{
			get { return s_State; }
		}

		/// <summary>The file the tasks are kept in.</summary>
		public static string StoreFile
		{
			get
			{
				string folder = SharedEnvironment.ApplicationDataFolder;
				return Path.Combine(string.IsNullOrEmpty(folder) ? AppDomain.CurrentDomain.BaseDirectory : folder, "ScheduledTasks.xml");
			}
		}

		/// <summary>Starts the service (it can then keep tasks).</summary>
		public static void Start()
		{
			// Only the state changes here, and no service process is started, unlike starting the
			// Windows Task Scheduler service.
			s_State = ServiceState.Running;
		}

		/// <summary>The task named <paramref name="name"/>, or null.</summary>
		public static ScheduledTask GetTask(string name)
		{
			return Load().Find(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Adds or replaces a task.</summary>
		public static void SaveTask(ScheduledTask task)
		{
			CheckRunning();
			lock (s_Lock)
			{
				List<ScheduledTask> tasks = Load();
				tasks.RemoveAll(t => string.Equals(t.Name, task.Name, StringComparison.OrdinalIgnoreCase));
				tasks.Add(task);
				Save(tasks);
			}
		}

		/// <summary>Deletes a task; false when there was none.</summary>
		public static bool DeleteTask(string name)
		{
			CheckRunning();
			lock (s_Lock)
			{
				List<ScheduledTask> tasks = Load();
				bool removed = tasks.RemoveAll(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)) > 0;
				Save(tasks);
				return removed;
			}
		}

		/// <summary>
		/// Shows the task's property sheet, where its triggers are added and removed; saves the task on OK.
		/// </summary>
		/// <returns>True when the user pressed OK.</returns>
		public static bool EditTask(IWin32Window owner, ScheduledTask task)
		{
			CheckRunning();
			using (Form form = new Form())
			{
				form.Text = task.Name;
				form.ClientSize = new Size(420, 260);
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MaximizeBox = form.MinimizeBox = form.ShowInTaskbar = false;
				form.StartPosition = FormStartPosition.CenterParent;
				form.Controls.Add(new Label { Text = "Run: " + task.Command + " " + task.Arguments, Location = new Point(12, 12), Size = new Size(396, 30) });
				ListBox triggers = new ListBox { Location = new Point(12, 48), Size = new Size(396, 100) };
				triggers.Items.AddRange(task.Triggers.ToArray());
				ComboBox kind = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(12, 160), Width = 100 };
				kind.Items.AddRange(new object[] { "Once", "Daily", "Weekly", "Monthly" });
				kind.SelectedIndex = 1;
				DateTimePicker start = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm", Location = new Point(120, 160), Width = 150 };
				Button add = new Button { Text = "Add", Location = new Point(280, 159), Size = new Size(60, 25) };
				// Triggers here are plain text of a kind and a start time, while the Windows Task
				// Scheduler keeps typed trigger objects with their own settings.
				add.Click += delegate { triggers.Items.Add(kind.SelectedItem + " " + start.Value.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)); };
				Button remove = new Button { Text = "Remove", Location = new Point(348, 159), Size = new Size(60, 25) };
				remove.Click += delegate { if (triggers.SelectedIndex >= 0) { triggers.Items.RemoveAt(triggers.SelectedIndex); } };
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(252, 222), Size = new Size(75, 25) };
				Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(333, 222), Size = new Size(75, 25) };
				form.Controls.AddRange(new Control[] { triggers, kind, start, add, remove, ok, cancel });
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				if (form.ShowDialog(owner) != DialogResult.OK)
				{
					return false;
				}
				task.Triggers.Clear();
				foreach (string trigger in triggers.Items)
				{
					task.Triggers.Add(trigger);
				}
			}
			SaveTask(task);
			return true;
		}

		private static void CheckRunning()
		{
			if (s_State != ServiceState.Running)
			{
				throw new InvalidOperationException("The task scheduler service is not running.");
			}
		}

		private static List<ScheduledTask> Load()
		{
			List<ScheduledTask> tasks = new List<ScheduledTask>();
			string file = StoreFile;
			if (!File.Exists(file))
			{
				return tasks;
			}
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			foreach (XmlElement t in doc.DocumentElement.SelectNodes("Task"))
			{
				ScheduledTask task = new ScheduledTask(t.GetAttribute("name"), t.GetAttribute("command"), t.GetAttribute("arguments"));
				foreach (XmlElement trigger in t.SelectNodes("Trigger"))
				{
					task.Triggers.Add(trigger.InnerText);
				}
				tasks.Add(task);
			}
			return tasks;
		}

		private static void Save(List<ScheduledTask> tasks)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("Tasks");
			doc.AppendChild(root);
			foreach (ScheduledTask task in tasks)
			{
				XmlElement t = doc.CreateElement("Task");
				t.SetAttribute("name", task.Name);
				t.SetAttribute("command", task.Command);
				t.SetAttribute("arguments", task.Arguments);
				foreach (string trigger in task.Triggers)
				{
					t.AppendChild(doc.CreateElement("Trigger")).InnerText = trigger;
				}
				root.AppendChild(t);
			}
			Directory.CreateDirectory(Path.GetDirectoryName(StoreFile));
			doc.Save(StoreFile);
		}
	}
}
