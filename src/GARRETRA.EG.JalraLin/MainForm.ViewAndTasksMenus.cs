/*
 * Builds the View menu's workspace tiling entries and the Tasks menu with its Data submenu, and
 * runs the Template Manager dialog. _CreateTasksMenuItems creates the top-level task entries, adds
 * them to tsbTasks in groups split by _Separator, and only then fills the Data and OLAP submenus,
 * because those calls hang items under parents made here. Captions come from _MenuText keys and
 * icons from Images at the small size. The Template Manager is driven by the m_OpenTemplateManager
 * flag, which LaunchTemplateManagerLoop clears before showing the dialog, so the dialog opens
 * again only when something sets the flag anew.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using GARRETRA.SharedImages;

namespace GARRETRA.EG.JalraLin
{
	public sealed partial class MainForm : Form
	{
		#region Menu Item Init

		/// <summary>
		/// Creates the three tiling choices and adds them under tsiViewWorkspaceLayout, which must
		/// already exist when this runs. Single starts checked, and CheckOnClick is off on all
		/// three, so a click does not flip a check mark by itself; only the click handlers are
		/// wired to react.
		/// </summary>
		void _CreateViewWorkspaceLayoutMenuItems()
		{
			tsiViewWorkspaceSingle = new ToolStripMenuItem(_MenuText("TileSingle"));
			tsiViewWorkspaceSingle.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiViewWorkspaceSingle.Image = Images.GetIconAsBitmap(Images.IMAGEID.E3D_TILING_SINGLE, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiViewWorkspaceSingle.Click += new EventHandler(OnWindowTileSingle);
			tsiViewWorkspaceSingle.Checked = true;
			tsiViewWorkspaceSingle.CheckOnClick = false;

			tsiViewWorkspaceSideBySide = new ToolStripMenuItem(_MenuText("TileSideBySide"));
			tsiViewWorkspaceSideBySide.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiViewWorkspaceSideBySide.Image = Images.GetIconAsBitmap(Images.IMAGEID.E3D_TILING_SIDEBYSIDE, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiViewWorkspaceSideBySide.Click += new EventHandler(OnWindowTileSideBySide);
			tsiViewWorkspaceSideBySide.CheckOnClick = false;

			tsiViewWorkspaceStacked = new ToolStripMenuItem(_MenuText("TileStacked"));
			tsiViewWorkspaceStacked.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiViewWorkspaceStacked.Image = Images.GetIconAsBitmap(Images.IMAGEID.E3D_TILING_STACKED, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiViewWorkspaceStacked.Click += new EventHandler(OnWindowTileStacked);
			tsiViewWorkspaceStacked.CheckOnClick = false;

			// The drop-down order is Single, Stacked, SideBySide, which differs from the order the
			// items are created in.
			tsiViewWorkspaceLayout.DropDownItems.AddRange(new ToolStripItem[]
			{tsiViewWorkspaceSingle, tsiViewWorkspaceStacked, tsiViewWorkspaceSideBySide});
		}

		void _CreateTasksMenuItems()
		{
			tsiTasksData = new ToolStripMenuItem(_MenuText("Tasks.Data"));
			tsiTasksData.DisplayStyle = ToolStripItemDisplayStyle.Text;

			tsiTasksDescribe = new ToolStripMenuItem(_MenuText("Tasks.Describe"));
			tsiTasksDescribe.DisplayStyle = ToolStripItemDisplayStyle.Text;

			tsiTasksGraph = new ToolStripMenuItem(_MenuText("Tasks.Graph"));
			tsiTasksGraph.DisplayStyle = ToolStripItemDisplayStyle.Text;

			tsiTasksAnova = new ToolStripMenuItem(_MenuText("Tasks.Anova"));
			tsiTasksAnova.DisplayStyle = ToolStripItemDisplayStyle.Text;

			tsiTasksRegression = new ToolStripMenuItem(_MenuText("Tasks.Regression"));
			tsiTasksRegression.DisplayStyle = ToolStripItemDisplayStyle.Text;

			tsiTasksMultivariate = new ToolStripMenuItem(_MenuText("Tasks.Multivariate"));
			tsiTasksMultivariate.DisplayStyle = ToolStripItemDisplayStyle.Text;

			tsiTasksSurvival = new ToolStripMenuItem(_MenuText("Tasks.Survival"));
			tsiTasksSurvival.DisplayStyle = ToolStripItemDisplayStyle.Text;

			tsiTasksCapability = new ToolStripMenuItem(_MenuText("Tasks.Capability"));
			tsiTasksCapability.DisplayStyle = ToolStripItemDisplayStyle.Text;

			tsiTasksControlCharts = new ToolStripMenuItem(_MenuText("Tasks.ControlCharts"));
			tsiTasksControlCharts.DisplayStyle = ToolStripItemDisplayStyle.Text;

			tsiTasksParetoCharts = new ToolStripMenuItem(_MenuText("Tasks.ParetoCharts"));
			// The Pareto item is hidden but still goes into the drop-down list below, so the field
			// always holds a created item. Its DisplayStyle is left at the default.
			tsiTasksParetoCharts.Visible = false; // Remove from menu

			tsiTasksTimeSeries = new ToolStripMenuItem(_MenuText("Tasks.TimeSeries"));
			tsiTasksTimeSeries.DisplayStyle = ToolStripItemDisplayStyle.Text;

			tsiTasksDataMining = new ToolStripMenuItem(_MenuText("Tasks.DataMining"));
			tsiTasksDataMining.DisplayStyle = ToolStripItemDisplayStyle.Text;

			tsiTasksOlap = new ToolStripMenuItem(_MenuText("Tasks.Olap"));
			tsiTasksOlap.DisplayStyle = ToolStripItemDisplayStyle.Text;
			// This handler runs each time the OLAP submenu is about to open, before its items are
			// shown.
			tsiTasksOlap.DropDownOpening += new EventHandler(_OnOlapDropDownOpening);

			tsiTasksTaskTemplates = new ToolStripMenuItem(_MenuText("Tasks.TaskTemplates"));
			tsiTasksTaskTemplates.DisplayStyle = ToolStripItemDisplayStyle.Text;
			tsiTasksTaskTemplates.Tag = "Placeholder";

			tsbTasks.DropDownItems.AddRange(new ToolStripItem[]
				{tsiTasksData, tsiTasksDescribe, tsiTasksGraph, _Separator,
				tsiTasksAnova, tsiTasksRegression, tsiTasksMultivariate, tsiTasksSurvival, _Separator,
				tsiTasksCapability, tsiTasksControlCharts, tsiTasksParetoCharts, _Separator,
				tsiTasksTimeSeries, tsiTasksDataMining, _Separator,
				tsiTasksOlap, _Separator,
				tsiTasksTaskTemplates});
			// The Data submenu is filled only after tsiTasksData has been created above, because
			// that method adds its items to tsiTasksData.DropDownItems.
			_CreateTasksDataMenuItems();

			_CreateTasksOlapMenuItems();
		}

		/// <summary>
		/// Setting the flag before calling the loop makes the dialog open once for this click.
		/// </summary>
		void OnTemplateManager_Click(Object sender, EventArgs e)
		{
			m_OpenTemplateManager = true;
			LaunchTemplateManagerLoop();
		}

		// Shows the Template Manager when it was asked for (also after a task launched from it: the manager's Run
		// asks for it again), lists the templates anew in the Task Templates menu, then launches the template run.
		void LaunchTemplateManagerLoop()
		{
			if (!m_OpenTemplateManager)
				return;
			m_OpenTemplateManager = false;
			string template = null;
			// The TaskIcons object is built from taskReg. The chosen file name is copied out
			// before the using block disposes the manager, and it stays null unless the dialog
			// returns OK.
			using (GARRETRA.Shared.TemplateManager manager = new GARRETRA.Shared.TemplateManager(new GARRETRA.Shared.AddIns.Consumers.TaskIcons(taskReg)))
			{
				if (manager.ShowDialog(this) == DialogResult.OK)
					template = manager.TemplateFileName;
			}
			// The task menus are rebuilt whether the dialog was accepted or cancelled, so the Task
			// Templates list reflects whatever was changed in the manager.
			CreateTaskMenus(false, false, true);
			// A throwaway menu item carrying the file name in its Tag lets the existing template
			// click handler launch the run exactly as if the template had been picked from the
			// menu.
			if (template != null)
				OnTaskTemplateItemClicked(new ToolStripMenuItem { Tag = template }, EventArgs.Empty);
		}

		void _CreateTasksDataMenuItems()
		{
			// Filter...
			tsiTasksDataFilter = new ToolStripMenuItem(_MenuText("Tasks.Data.Filter"));
			tsiTasksDataFilter.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksDataFilter.Image = Images.GetIconAsBitmap(Images.IMAGEID.DATA_FILTER, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksDataFilter.Click += new EventHandler(OnDataFilter);

			// Advanced query...
			tsiTasksDataAdvancedQuery = new ToolStripMenuItem(_MenuText("Tasks.Data.AdvancedQuery"));
			tsiTasksDataAdvancedQuery.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksDataAdvancedQuery.Image = Images.GetIconAsBitmap(Images.IMAGEID.DATA_QUERY_ADVANCED, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			// Only this item among the three is given a Name, which lets it be looked up by the
			// key "FilterAndQuery" in an item collection.
			tsiTasksDataAdvancedQuery.Name = "FilterAndQuery";
			tsiTasksDataAdvancedQuery.Click += new EventHandler(OnDataAdvancedQuery);

			// Append Table
			tsiTasksDataAppendTable = new ToolStripMenuItem(_MenuText("Tasks.Data.AppendTable"));
			tsiTasksDataAppendTable.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			tsiTasksDataAppendTable.Image = Images.GetIconAsBitmap(Images.IMAGEID.DATA_APPEND, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
			tsiTasksDataAppendTable.Click += new EventHandler(OnDataAppendTable);

			// Filter, Advanced query and Append Table appear in this order, and tsiTasksData must
			// already have been created by _CreateTasksMenuItems.
			tsiTasksData.DropDownItems.AddRange(new ToolStripItem[]{tsiTasksDataFilter,
				tsiTasksDataAdvancedQuery, tsiTasksDataAppendTable});
		}
		#endregion

	}
}
