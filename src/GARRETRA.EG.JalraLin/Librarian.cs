using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GARRETRA.Shared.AddIns;

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// Builds the task menus from the add-in registry: one submenu of items per task category (Data, Describe,
	/// Graph, ANOVA, ...), the Tools tasks and the custom add-ins. Each item's Tag is a TaskItem and its click
	/// goes to the handler given. The *Copy properties make new items for the contextual tool bars.
	/// With no add-ins installed every submenu is empty and only the menus' fixed items remain.
	/// </summary>
	public class Librarian
	{
		private const string Data = "Data", Describe = "Describe", Graph = "Graph", Anova = "ANOVA",
			Regression = "Regression", Multivariate = "Multivariate", Survival = "Survival Analysis",
			Capability = "Capability", ControlCharts = "Control Charts", ParetoCharts = "Pareto Charts",
			TimeSeries = "Time Series", DataMining = "Data Mining", Tools = "Tools";

		private readonly AddInRegistry m_Registry;
		private readonly EventHandler m_TaskClick;
		private readonly Dictionary<string, List<AddIn>> m_Tasks = new Dictionary<string, List<AddIn>>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, ToolStripItem[]> m_Menus = new Dictionary<string, ToolStripItem[]>(StringComparer.OrdinalIgnoreCase);
		private ToolStripItem[] m_AddinSubmenu = new ToolStripItem[0];

		/// <summary>
		/// Prepares the menus of the registry's tasks; taskClick handles a click on any task item.
		/// templateClick would handle task-template items: the menus built here list no templates.
		/// </summary>
		public Librarian(AddInRegistry registry, EventHandler taskClick, EventHandler templateClick)
		{
			if (registry == null)
				throw new ArgumentNullException("registry");
			m_Registry = registry;
			m_TaskClick = taskClick;
		}

		#region Building

		/// <summary>Builds the submenu of the custom (non-standard) add-ins.</summary>
		public void InitializeAddInMenu()
		{
			List<AddIn> custom = new List<AddIn>();
			foreach (AddIn addIn in m_Registry.AddIns)
			{
				if (!addIn.StandardCategory)
					custom.Add(addIn);
			}
			m_AddinSubmenu = CreateItems(custom);
		}

		/// <summary>Builds the submenus of the standard tasks, by category.</summary>
		public void InitializeTaskMenu()
		{
			m_Tasks.Clear();
			m_Menus.Clear();
			foreach (AddIn addIn in m_Registry.AddIns)
			{
				if (!addIn.StandardCategory || string.IsNullOrEmpty(addIn.Category))
					continue;
				List<AddIn> tasks;
				if (!m_Tasks.TryGetValue(addIn.Category, out tasks))
				{
					tasks = new List<AddIn>();
					m_Tasks.Add(addIn.Category, tasks);
				}
				tasks.Add(addIn);
			}
			foreach (KeyValuePair<string, List<AddIn>> category in m_Tasks)
			{
				m_Menus[category.Key] = CreateMenu(category.Key);
			}
		}

		private ToolStripItem[] CreateMenu(string category)
		{
			List<AddIn> tasks;
			if (!m_Tasks.TryGetValue(category, out tasks))
				return new ToolStripItem[0];
			ToolStripItem[] items = CreateItems(tasks);
			if (category == ParetoCharts && items.Length > 0)
			{
				// The Pareto tasks come as one menu item holding them, put in the Tasks menu as it is.
				ToolStripMenuItem holder = new ToolStripMenuItem(ParetoCharts);
				holder.DropDownItems.AddRange(items);
				return new ToolStripItem[] { holder };
			}
			return items;
		}

		private ToolStripItem[] CreateItems(List<AddIn> tasks)
		{
			tasks.Sort(delegate(AddIn a, AddIn b) { return string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase); });
			ToolStripItem[] items = new ToolStripItem[tasks.Count];
			for (int i = 0; i < tasks.Count; i++)
			{
				AddIn task = tasks[i];
				ToolStripMenuItem item = new ToolStripMenuItem(task.Name);
				item.Tag = new TaskItem(new Guid(task.Clsid), task.ViewTypes.Length > 1);
				if (m_TaskClick != null)
					item.Click += m_TaskClick;
				items[i] = item;
			}
			return items;
		}

		private ToolStripItem[] Menu(string category)
		{
			ToolStripItem[] items;
			return m_Menus.TryGetValue(category, out items) ? items : new ToolStripItem[0];
		}

		#endregion

		#region Submenus

		/// <summary>The custom add-ins.</summary>
		public ToolStripItem[] AddinSubmenu { get { return m_AddinSubmenu; } }

		/// <summary>The data tasks.</summary>
		public ToolStripItem[] DataSubmenu { get { return Menu(Data); } }

		/// <summary>The describing tasks.</summary>
		public ToolStripItem[] DescribeSubmenu { get { return Menu(Describe); } }

		/// <summary>The graph tasks.</summary>
		public ToolStripItem[] GraphSubmenu { get { return Menu(Graph); } }

		/// <summary>The ANOVA tasks.</summary>
		public ToolStripItem[] AnovaSubmenu { get { return Menu(Anova); } }

		/// <summary>The regression tasks.</summary>
		public ToolStripItem[] RegressionSubmenu { get { return Menu(Regression); } }

		/// <summary>The multivariate tasks.</summary>
		public ToolStripItem[] MultivariateSubmenu { get { return Menu(Multivariate); } }

		/// <summary>The survival analysis tasks.</summary>
		public ToolStripItem[] SurvivalSubmenu { get { return Menu(Survival); } }

		/// <summary>The capability tasks.</summary>
		public ToolStripItem[] CapabilitySubmenu { get { return Menu(Capability); } }

		/// <summary>The control chart tasks.</summary>
		public ToolStripItem[] ControlChartsSubmenu { get { return Menu(ControlCharts); } }

		/// <summary>One item holding the Pareto chart tasks, or none.</summary>
		public ToolStripItem[] ParetoChartSubmenu { get { return Menu(ParetoCharts); } }

		/// <summary>The time series tasks.</summary>
		public ToolStripItem[] TimeSeriesSubmenu { get { return Menu(TimeSeries); } }

		/// <summary>The data mining tasks.</summary>
		public ToolStripItem[] DataMiningSubmenu { get { return Menu(DataMining); } }

		/// <summary>The tasks of the Tools menu.</summary>
		public ToolStripItem[] ToolsSubmenu { get { return Menu(Tools); } }

		/// <summary>New items of the data tasks (an item can sit in one menu only).</summary>
		public ToolStripItem[] DataSubmenuCopy { get { return CreateMenu(Data); } }

		/// <summary>New items of the describing tasks.</summary>
		public ToolStripItem[] DescribeSubmenuCopy { get { return CreateMenu(Describe); } }

		/// <summary>New items of the graph tasks.</summary>
		public ToolStripItem[] GraphSubmenuCopy { get { return CreateMenu(Graph); } }

		/// <summary>New items of the ANOVA tasks.</summary>
		public ToolStripItem[] AnovaSubmenuCopy { get { return CreateMenu(Anova); } }

		/// <summary>New items of the regression tasks.</summary>
		public ToolStripItem[] RegressionSubmenuCopy { get { return CreateMenu(Regression); } }

		/// <summary>New items of the multivariate tasks.</summary>
		public ToolStripItem[] MultivariateSubmenuCopy { get { return CreateMenu(Multivariate); } }

		/// <summary>New items of the survival analysis tasks.</summary>
		public ToolStripItem[] SurvivalSubmenuCopy { get { return CreateMenu(Survival); } }

		/// <summary>New items of the capability tasks.</summary>
		public ToolStripItem[] CapabilitySubmenuCopy { get { return CreateMenu(Capability); } }

		/// <summary>New items of the control chart tasks.</summary>
		public ToolStripItem[] ControlChartsSubmenuCopy { get { return CreateMenu(ControlCharts); } }

		/// <summary>A new item holding the Pareto chart tasks, or none.</summary>
		public ToolStripItem[] ParetoChartSubmenuCopy { get { return CreateMenu(ParetoCharts); } }

		/// <summary>New items of the time series tasks.</summary>
		public ToolStripItem[] TimeSeriesSubmenuCopy { get { return CreateMenu(TimeSeries); } }

		/// <summary>New items of the data mining tasks.</summary>
		public ToolStripItem[] DataMiningSubmenuCopy { get { return CreateMenu(DataMining); } }

		#endregion
	}
}
