/*
 * Builds the main form's Program, Tools and Help menu items, rebuilds the Task, add-in and
 * task-template menus from the Librarian and the template folders, and refreshes the enabled,
 * visible and checked state of menu and toolbar items each time a drop-down opens. The _Create
 * methods build items that CreateTaskMenus later clears, reuses or uses as position markers, such
 * as tsiToolsAddInManager, tsiToolsEGExplorer and tsiToolsProjectMaintenance. So those items must
 * exist before any rebuild. The state methods read the active element, the open project and the
 * focused view's command interfaces. A null interface becomes disabled, hidden or unchecked items.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.SDS.Model;
using GARRETRA.EG.SDS.Model.Proxies;
using File = System.IO.File;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.SharedImages;
using GARRETRA.Shared;
using GARRETRA.Shared.AddIns.Consumers;
using GARRETRA.Shared.MSOffice;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.Utilities;
using IMAGEID = GARRETRA.SharedImages.Images.IMAGEID;

#endregion Using Directives

namespace GARRETRA.EG.JalraLin
    {
    /// <summary>
    /// The main form for the Enterprise Guide application.
    /// </summary>
    public sealed partial class MainForm : Form
        {

        #region Private Methods

        #region Create toolstrip items

        /// <summary>
        /// Builds the flow and grid Analyze items, each text-only with its own click handler, and
        /// attaches them under tsiProgramAnalyze, so that parent item must already exist when this
        /// runs.
        /// </summary>
        private void _CreateProgramAnalyzeMenuItems()
            {
            tsiProgramAnalyzeFlow = new ToolStripMenuItem(_MenuText("Program.AnalyzeFlow"));
            tsiProgramAnalyzeFlow.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiProgramAnalyzeFlow.Name = "ProgramAnalyzeFlow";
            tsiProgramAnalyzeFlow.Click += new EventHandler(OnCodeAnalyzeProgram);

            tsiProgramAnalyzeGrid = new ToolStripMenuItem(_MenuText("Program.AnalyzeGrid"));
            tsiProgramAnalyzeGrid.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiProgramAnalyzeGrid.Name = "ProgramAnalyzeGrid";
            tsiProgramAnalyzeGrid.Click += new EventHandler(OnCodeAnalyzeProgramForGrid);

            // AddRange appends in array order, which is the order the items appear in the
            // drop-down.
            tsiProgramAnalyze.DropDownItems.AddRange(
                new ToolStripItem[]
                {
                tsiProgramAnalyzeFlow
                    , tsiProgramAnalyzeGrid
                });
            }
        
        /// <summary>
        /// Builds the Macros drop-down: record and stop, a separator, then run and the Macros
        /// dialog item, the only one with an icon. _UpdateProgramCommands later decides which of
        /// these can be chosen.
        /// </summary>
        private void _CreateProgramMacrosMenuItems()
            {
            tsiProgramMacrosRecordNew = new ToolStripMenuItem(_MenuText("Program.Macros.New"));
            tsiProgramMacrosRecordNew.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiProgramMacrosRecordNew.Name = "EditorMacrosRecordNew";
            tsiProgramMacrosRecordNew.Click += new EventHandler(OnMacrosRecord);

            tsiProgramMacrosStopRecording = new ToolStripMenuItem(_MenuText("Program.Macros.Stop"));
            tsiProgramMacrosStopRecording.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiProgramMacrosStopRecording.Name = "EditorMacrosRecordStop";
            // The stop item is wired to the same OnMacrosRecord handler as the record item.
            tsiProgramMacrosStopRecording.Click += new EventHandler(OnMacrosRecord);

            tsiProgramMacrosRunMacros = new ToolStripMenuItem(_MenuText("Program.Macros.Run"));
            tsiProgramMacrosRunMacros.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiProgramMacrosRunMacros.Name = "EditorMacrosRunMacros";
            tsiProgramMacrosRunMacros.Click += new EventHandler(OnMacrosRunMacros);

            tsiProgramMacrosMacros = new ToolStripMenuItem(_MenuText("Program.Macros.Macros"));
            tsiProgramMacrosMacros.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            // The icon is drawn as a bitmap at the shared small image size for both width and
            // height.
            tsiProgramMacrosMacros.Image = Images.GetIconAsBitmap(IMAGEID.COMMAND_MACROS, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            tsiProgramMacrosMacros.Name = "EditorMacrosMacros";
            tsiProgramMacrosMacros.Click += new EventHandler(OnMacrosMacros);

            tsiProgramMacros.DropDownItems.AddRange(
                new ToolStripItem[]
                {
                tsiProgramMacrosRecordNew
                    , tsiProgramMacrosStopRecording
                    , _Separator
                    , tsiProgramMacrosRunMacros
                    , tsiProgramMacrosMacros
                });
            }

        /// <summary>
        /// Builds the split-view choices. These items get no Name; _UpdateProgramCommands sets
        /// their check marks so exactly one matches the active editor's split style.
        /// </summary>
        private void _CreateProgramSplitMenuItems()
            {
            tsiProgramSplitNone = new ToolStripMenuItem(_MenuText("Program.Split.None"));
            tsiProgramSplitNone.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiProgramSplitNone.Click += new EventHandler(OnProgramSplitNone);

            tsiProgramSplitSideBySide = new ToolStripMenuItem(_MenuText("Program.Split.SideBySide"));
            tsiProgramSplitSideBySide.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiProgramSplitSideBySide.Click += new EventHandler(OnProgramSplitSideBySide);

            tsiProgramSplitStacked = new ToolStripMenuItem(_MenuText("Program.Split.Stacked"));
            tsiProgramSplitStacked.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiProgramSplitStacked.Click += new EventHandler(OnProgramSplitStacked);

            tsiProgramSplitBoth = new ToolStripMenuItem(_MenuText("Program.Split.Both"));
            tsiProgramSplitBoth.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiProgramSplitBoth.Click += new EventHandler(OnProgramSplitBoth);

            // Display order puts Stacked before SideBySide, unlike the creation order above.
            tsiProgramSplit.DropDownItems.AddRange(
                new ToolStripItem[]
                {
                tsiProgramSplitNone
                    , _Separator
                    , tsiProgramSplitStacked
                    , tsiProgramSplitSideBySide
                    , tsiProgramSplitBoth
                });
            }

        /// <summary>
        /// Builds the Tools drop-down. tsiToolsEGExplorer must come before
        /// tsiToolsProjectMaintenance, because CreateTaskMenus treats everything between them as
        /// the slot for Librarian-supplied tools and replaces it on each rebuild.
        /// </summary>
        private void _CreateToolsMenuItems()
            {
            // The add-in parent has no click handler; it only holds the children added here and in
            // CreateTaskMenus.
            tsiToolsAddIn = new ToolStripMenuItem(_MenuText("Tools.AddIn"));
            tsiToolsAddIn.DisplayStyle = ToolStripItemDisplayStyle.Text;

            tsiToolsCreateHtmlDocument = new ToolStripMenuItem(_MenuText("Tools.CreateHtmlDocument"));
            tsiToolsCreateHtmlDocument.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiToolsCreateHtmlDocument.Image = Images.GetIconAsBitmap(IMAGEID.COMMAND_DOCUMENTBUILDER, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            tsiToolsCreateHtmlDocument.Name = "ToolsDocumentBuilder";
            tsiToolsCreateHtmlDocument.Click += new EventHandler(OnShowDocumentBuilderDialog);

            tsiToolsStyleManager = new ToolStripMenuItem(_MenuText("Tools.StyleManager"));
            tsiToolsStyleManager.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiToolsStyleManager.Image = Images.GetIconAsBitmap(IMAGEID.COMMAND_STYLEDLG, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            tsiToolsStyleManager.Name = "ToolsStyleManager";
            tsiToolsStyleManager.Click += new EventHandler(OnShowStyleManagerDialog);

            tsiToolsEGExplorer = new ToolStripMenuItem(_MenuText("Tools.EGExplorer"));
            tsiToolsEGExplorer.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tsiToolsEGExplorer.Image = Images.GetIconAsBitmap(IMAGEID.EGEXPLORERDIALOG, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            tsiToolsEGExplorer.Name = "ToolsEGExplorer";
            tsiToolsEGExplorer.Click += new EventHandler(OnToolsEGExplorer);
            
            // _OnToolsDropDownOpening enables this item only while a project is loaded.
            tsiToolsProjectMaintenance = new ToolStripMenuItem(_MenuText("Tools.ReplaceGarretraServer"));
            tsiToolsProjectMaintenance.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiToolsProjectMaintenance.Name = "Rename Server";
            tsiToolsProjectMaintenance.Click += new EventHandler(OnToolsProjectMaintenance);

            // Whether any element has open data is checked each time the Tools menu opens.
            tsiToolsViewOpenData = new ToolStripMenuItem(_MenuText("Tools.ViewOpenData"));
            tsiToolsViewOpenData.DisplayStyle = ToolStripItemDisplayStyle.Text;                
            tsiToolsViewOpenData.Click += new EventHandler(OnViewOpenData);
            
            tsiToolsOptions = new ToolStripMenuItem(_MenuText("Tools.Options"));
            tsiToolsOptions.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;             
            tsiToolsOptions.Image = Images.GetIconAsBitmap(IMAGEID.COMMAND_OPTIONS_DIALOG, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            tsiToolsOptions.Name = "ToolsOptions";
            tsiToolsOptions.Click += new EventHandler(OnShowOptionsDialog);

            tsbTools.DropDownItems.AddRange(
                new ToolStripItem[]
                {
                tsiToolsAddIn
                    , tsiToolsCreateHtmlDocument
                    , tsiToolsStyleManager
                    , _Separator
                    , tsiToolsEGExplorer               
                    , tsiToolsProjectMaintenance
                    , tsiToolsViewOpenData
                    , _Separator
                    , tsiToolsOptions
                });

            // Must run after tsiToolsAddIn is created, because the add-in manager is added into
            // that item's drop-down.
            _CreateToolsAddInMenuItems();
            }

        /// <summary>
        /// Makes the add-in manager the first entry under Tools &gt; Add-In. CreateTaskMenus treats
        /// a count of one as the state with no add-ins listed.
        /// </summary>
        private void _CreateToolsAddInMenuItems()
            {
            tsiToolsAddInManager = new ToolStripMenuItem(_MenuText("Tools.AddIn.Manager"));
            tsiToolsAddInManager.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiToolsAddInManager.Name = "Addin Manager";
            tsiToolsAddInManager.Click += new EventHandler(OnToolsAddinManager);

            tsiToolsAddIn.DropDownItems.Add(tsiToolsAddInManager);
            }

        /// <summary>
        /// Builds the Help drop-down: product help, syntax help, tutorial, a separator, the web
        /// submenu, another separator and About. It then fills the web submenu.
        /// </summary>
        private void _CreateHelpMenuItems()
            {
            tsiHelpEGHelp = new ToolStripMenuItem(_MenuText("Help.EGHelp"));
            tsiHelpEGHelp.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiHelpEGHelp.Name = "HelpEnterprijalraLinHelp";
            tsiHelpEGHelp.Click += new EventHandler(OnShowHelp);

            tsiHelpSyntaxHelp = new ToolStripMenuItem(_MenuText("Help.SyntaxHelp"));
            tsiHelpSyntaxHelp.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiHelpSyntaxHelp.Name = "HelpSyntaxHelp";
            tsiHelpSyntaxHelp.Click += new EventHandler(OnShowSyntaxHelp);
            // Syntax help is shown only when common.chm exists in the shared help folder. The
            // check runs here, when the item is built, and not when the menu opens.
            string sFilePath = Path.Combine(SharedEnvironment.HelpFolder, "common.chm");
            tsiHelpSyntaxHelp.Visible = File.Exists(sFilePath);

            tsiHelpTutorial = new ToolStripMenuItem(_MenuText("Help.Tutorial"));
            tsiHelpTutorial.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiHelpTutorial.Name = "HelpGettingStartedTutorial";
            tsiHelpTutorial.Click += new EventHandler(OnShowTutorial);

            // The web item is a container with no handler; _CreateHelpWebMenuItems supplies its
            // children.
            tsiHelpWeb = new ToolStripMenuItem(_MenuText("Help.Web"));
            tsiHelpWeb.DisplayStyle = ToolStripItemDisplayStyle.Text;

            tsiHelpAbout = new ToolStripMenuItem(_MenuText("Help.About"));
            tsiHelpAbout.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiHelpAbout.Name = "HelpAboutEnterprijalraLin";
            tsiHelpAbout.Click += new EventHandler(OnShowAboutDialog);

            tsbHelp.DropDownItems.AddRange(
                new ToolStripItem[]
                {
                tsiHelpEGHelp
                    , tsiHelpSyntaxHelp
                    , tsiHelpTutorial
                    , _Separator
                    , tsiHelpWeb
                    , _Separator
                    , tsiHelpAbout
                });

            // Called after tsiHelpWeb exists, since it fills that item's drop-down.
            _CreateHelpWebMenuItems();
            }

        /// <summary>
        /// Builds the web submenu in three groups split by separators: product and support pages,
        /// then updates and hotfixes, then the company home page. Each item routes its click to its
        /// own handler.
        /// </summary>
        private void _CreateHelpWebMenuItems()
            {
            tsiHelpWebEGHome = new ToolStripMenuItem(_MenuText("Help.Web.EGHome"));
            tsiHelpWebEGHome.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiHelpWebEGHome.Name = "HelpEnterprijalraLinHome";
            tsiHelpWebEGHome.Click += new EventHandler(OnShowEGHomeWebPage);

            tsiHelpWebEGSupport = new ToolStripMenuItem(_MenuText("Help.Web.Support"));
            tsiHelpWebEGSupport.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiHelpWebEGSupport.Name = "HelpEGSupport";
            tsiHelpWebEGSupport.Click += new EventHandler(OnShowEGSupportWebPage);

            tsiHelpWebStatLibrary = new ToolStripMenuItem(_MenuText("Help.Web.StatLibrary"));
            tsiHelpWebStatLibrary.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiHelpWebStatLibrary.Name = "HelpStatLibrary";
            tsiHelpWebStatLibrary.Click += new EventHandler(OnShowStatLibraryWebPage);

            tsiHelpWebTechSupport = new ToolStripMenuItem(_MenuText("Help.Web.TechSupport"));
            tsiHelpWebTechSupport.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiHelpWebTechSupport.Name = "HelpTechnicalSupport";
            tsiHelpWebTechSupport.Click += new EventHandler(OnShowTechSupportWebPage);

            tsiHelpWebFeedback = new ToolStripMenuItem(_MenuText("Help.Web.Feedback"));
            tsiHelpWebFeedback.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiHelpWebFeedback.Name = "HelpSendFeedback";
            tsiHelpWebFeedback.Click += new EventHandler(OnShowFeedBackWebPage);

            tsiHelpWebUpdates = new ToolStripMenuItem(_MenuText("Help.Web.Updates"));
            tsiHelpWebUpdates.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiHelpWebUpdates.Name = "HelpUpdates";
            tsiHelpWebUpdates.Click += new EventHandler(OnShowUpdatesWebPage);

            tsiHelpWebHotfixes = new ToolStripMenuItem(_MenuText("Help.Web.Hotfixes"));
            tsiHelpWebHotfixes.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiHelpWebHotfixes.Name = "HelpHotfixes";
            tsiHelpWebHotfixes.Click += new EventHandler(OnShowHotfixesWebPage);

            tsiHelpWebGarretraHome = new ToolStripMenuItem(_MenuText("Help.Web.GarretraHome"));
            tsiHelpWebGarretraHome.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsiHelpWebGarretraHome.Name = "HelpGARRETRAInstituteHome";
            tsiHelpWebGarretraHome.Click += new EventHandler(OnShowGARRETRAHomeWebPage);

            tsiHelpWeb.DropDownItems.AddRange(
                new ToolStripItem[]
                {
                tsiHelpWebEGHome
                    , tsiHelpWebEGSupport
                    , tsiHelpWebStatLibrary
                    , tsiHelpWebTechSupport
                    , tsiHelpWebFeedback
                    , _Separator
                    , tsiHelpWebUpdates
                    , tsiHelpWebHotfixes
                    , _Separator
                    , tsiHelpWebGarretraHome
                });
            }

        #region CreateTaskMenu

        /// <summary>
        /// Initializes the Task menu.
        /// </summary>
        private void CreateTaskMenus(bool createTaskItems, bool createAddinItems, bool createTemplates)
            {
            // Each flag rebuilds one part on its own, so a caller can refresh only the add-ins,
            // the task menus or the templates.
            _logger.Debug("MainForm.CreateTaskMenus() - Initializing the Task menu");

            // The Librarian is created on the first call and reused afterwards. Task items it
            // builds send their clicks to OnTaskClick.
            if (m_Librarian == null)
                {
                m_Librarian = new Librarian(taskReg
                    , new EventHandler(OnTaskClick)
                    , null
                    );
                }

            if (createAddinItems)
                {
                // InitializeAddInMenu runs before AddinSubmenu is read, so the submenu reflects
                // the current set of add-ins.
                m_Librarian.InitializeAddInMenu();

                // A count above one means entries from an earlier call still follow the manager.
                // Resetting to the manager alone stops repeated calls from duplicating them.
                if (tsiToolsAddIn.DropDownItems.Count > 1)
                    {
                    tsiToolsAddIn.DropDownItems.Clear();
                    tsiToolsAddIn.DropDownItems.Add(tsiToolsAddInManager);
                    }

                // When a top-level Add-Ins menu exists, add-ins go there instead of under Tools,
                // so that menu is emptied first for the same reason.
                if (tsbTopLevelAddins != null)
                    tsbTopLevelAddins.DropDownItems.Clear();

                // With a null or empty submenu, Tools > Add-In keeps only the manager and gets no
                // trailing separator.
                if (m_Librarian.AddinSubmenu != null && m_Librarian.AddinSubmenu.Length > 0)
                    {
                    if (tsbTopLevelAddins != null)
                        tsbTopLevelAddins.DropDownItems.AddRange(m_Librarian.AddinSubmenu);
                    else
                        {
                        // The separator divides the manager from the add-in entries that follow
                        // it.
                        tsiToolsAddIn.DropDownItems.Add(_Separator);
                        tsiToolsAddIn.DropDownItems.AddRange(m_Librarian.AddinSubmenu);
                        }
                    }
                }

            if (createTaskItems)
                {
                // InitializeTaskMenu runs first so the category submenus read below are current.
                m_Librarian.InitializeTaskMenu();

                // The Data menu is rebuilt from scratch. Filter and advanced query come first,
                // append table appears only for users authorized for AppendTables, and then the
                // Librarian's data tasks follow.
                tsiTasksData.DropDownItems.Clear();
                tsiTasksData.DropDownItems.AddRange(
                    new ToolStripItem[]
                    {
                    tsiTasksDataFilter
                        , tsiTasksDataAdvancedQuery
                    });
                if (ActionProxy.IsAuthorized(eProgID.AppendTables))
                    {
                    tsiTasksData.DropDownItems.Add(tsiTasksDataAppendTable);
                    }


                // Each category from here on follows the same pattern: clear it, then add the
                // Librarian's items when there are any. A category left empty is hidden later by
                // CleanTaskMenu.
                if (m_Librarian.DataSubmenu != null)
                    tsiTasksData.DropDownItems.AddRange(m_Librarian.DataSubmenu);

                tsiTasksDescribe.DropDownItems.Clear();
                if (m_Librarian.DescribeSubmenu != null)
                    tsiTasksDescribe.DropDownItems.AddRange(m_Librarian.DescribeSubmenu);

                tsiTasksGraph.DropDownItems.Clear();
                if (m_Librarian.GraphSubmenu != null)
                    tsiTasksGraph.DropDownItems.AddRange(m_Librarian.GraphSubmenu);

                tsiTasksAnova.DropDownItems.Clear();
                if (m_Librarian.AnovaSubmenu != null)
                    tsiTasksAnova.DropDownItems.AddRange(m_Librarian.AnovaSubmenu);

                tsiTasksRegression.DropDownItems.Clear();
                if (m_Librarian.RegressionSubmenu != null)
                    tsiTasksRegression.DropDownItems.AddRange(m_Librarian.RegressionSubmenu);

                tsiTasksMultivariate.DropDownItems.Clear();
                if (m_Librarian.MultivariateSubmenu != null)
                    tsiTasksMultivariate.DropDownItems.AddRange(m_Librarian.MultivariateSubmenu);

                tsiTasksSurvival.DropDownItems.Clear();
                if (m_Librarian.SurvivalSubmenu != null)
                    tsiTasksSurvival.DropDownItems.AddRange(m_Librarian.SurvivalSubmenu);

                tsiTasksCapability.DropDownItems.Clear();
                if (m_Librarian.CapabilitySubmenu != null)
                    tsiTasksCapability.DropDownItems.AddRange(m_Librarian.CapabilitySubmenu);

                tsiTasksControlCharts.DropDownItems.Clear();
                if (m_Librarian.ControlChartsSubmenu != null)
                    tsiTasksControlCharts.DropDownItems.AddRange(m_Librarian.ControlChartsSubmenu);

                tsiTasksTimeSeries.DropDownItems.Clear();
                if (m_Librarian.TimeSeriesSubmenu != null)
                    tsiTasksTimeSeries.DropDownItems.AddRange(m_Librarian.TimeSeriesSubmenu);
                
                
                //---tsiTasksParetoCharts is created dynamically
                int index = tsbTasks.DropDownItems.IndexOf(tsiTasksParetoCharts);
                //Remove tsiTasksParetoChart
                tsbTasks.DropDownItems.Remove(tsiTasksParetoCharts);
                // The old Pareto item leaves the Tasks drop-down. Its position, captured just
                // before, is where the replacement goes, so the menu order is kept.
                tsiTasksParetoCharts = null;

                //Read paretoDrop down item from XML and replace tsiTasksParetoChart
                if (m_Librarian.ParetoChartSubmenu != null && m_Librarian.ParetoChartSubmenu.Length > 0)
                    {
                    // Only the first element of ParetoChartSubmenu is used, and it becomes the
                    // Pareto item itself rather than a child of it.
                    tsiTasksParetoCharts = (ToolStripMenuItem)m_Librarian.ParetoChartSubmenu[0];
                    tsbTasks.DropDownItems.Insert(index, tsiTasksParetoCharts);                    
                    }
                else
                    {
                    // Without Librarian items, a placeholder keeps the slot so the next rebuild
                    // still finds an index. It is hidden here, and CleanTaskMenu hides it again
                    // because it has no Tag and no children.
                    tsiTasksParetoCharts = new ToolStripMenuItem("ParetoCharts");
                    tsbTasks.DropDownItems.Insert(index, tsiTasksParetoCharts);

                    tsiTasksParetoCharts.Visible = false;
                    }

                // Data mining is filled only from a non-empty submenu.
                tsiTasksDataMining.DropDownItems.Clear();
                if (m_Librarian.DataMiningSubmenu != null && m_Librarian.DataMiningSubmenu.Length > 0)
                    tsiTasksDataMining.DropDownItems.AddRange(m_Librarian.DataMiningSubmenu);

                // Runs after every category is filled so its visibility decisions see the final
                // contents.
                CleanTaskMenu();

                //---- Tools ------
                int sIndex = tsbTools.DropDownItems.IndexOf(tsiToolsEGExplorer);
                // Example: with tsiToolsEGExplorer at index 4 and tsiToolsProjectMaintenance at 7,
                // removeCount is 7 - (4 + 1) = 2, which removes the two tools left from the
                // previous rebuild.
                int eIndex = tsbTools.DropDownItems.IndexOf(tsiToolsProjectMaintenance);

                //Remove all entries after EGExplorer up to ProjectMaintenance
                int removeCount = eIndex - (sIndex + 1);
                // The same index is removed each time because every removal shifts the next item
                // down into that position.
                for (int i = 0; i < removeCount; i++)
                    tsbTools.DropDownItems.RemoveAt(sIndex + 1);

                //Insert Tools menu in from xml
                if (m_Librarian.ToolsSubmenu != null)
                    {
                    // The pre-increment inserts the first tool at sIndex + 1, just after the
                    // explorer, and each later tool after the previous one. The tools therefore
                    // keep the Librarian's order and end up before tsiToolsProjectMaintenance.
                    for (int i = 0; i < m_Librarian.ToolsSubmenu.Length; i++)
                        tsbTools.DropDownItems.Insert(++sIndex, m_Librarian.ToolsSubmenu[i]);
                    }
                }

            if (createTemplates)
                {
                //---- -------- ------
                // Insert template manager for current menu root
                //---- -------- ------
                if (tsiTasksTemplateManager == null)
                    {
                    // The template manager item is created once and reused on later rebuilds.
                    tsiTasksTemplateManager = new ToolStripMenuItem(_MenuText("Tasks.TemplateManager"));
                    tsiTasksTemplateManager.Visible = true;
                    tsiTasksTemplateManager.Click += new EventHandler(OnTemplateManager_Click);
                    }

                // The drop-down restarts with the manager and a separator, so each call lists the
                // templates as they are on disk now.
                tsiTasksTaskTemplates.DropDownItems.Clear();
                tsiTasksTaskTemplates.DropDownItems.Add(tsiTasksTemplateManager);
                tsiTasksTaskTemplates.DropDownItems.Add(_Separator);

                //---- -------- -------- -------- ------
                // Insert task templates by category into the templates menu
                //---- -------- -------- ------ -------- ------
                string[] templateCategories;
                string[] templateFiles;
                string menuEntry;
                // One small task icon bitmap is shared by every category submenu.
                Image iconTemplates = SharedImages.Images.GetIconAsBitmap(IMAGEID.TASK, SharedImages.Images.SMALLIMAGESIZE, SharedImages.Images.SMALLIMAGESIZE);

                // Each category is a path; only its last segment becomes the menu text.
                TaskTemplateUtilities.EnumerateTemplateCategories(out templateCategories);

                ToolStripMenuItem menu;
                GARRETRA.Shared.TaskTemplateManagement mgt;
                ToolStripMenuItem submenu;
                foreach (string category in templateCategories)
                    {
                    // Example: for "Templates\Reports", Remove drops everything through the last
                    // backslash and leaves "Reports". With no backslash the index is -1, Remove(0,
                    // 0) removes nothing, and the whole string is used.
                    int slashIndex = category.LastIndexOf('\\');
                    menuEntry = category.Remove(0, slashIndex + 1);

                    TaskTemplateUtilities.EnumerateTemplatesFullPath(category, out templateFiles);

                    menu = new ToolStripMenuItem(menuEntry);
                    menu.Image = iconTemplates;

                    foreach (string templateFile in templateFiles)
                        {
                        // Each template file is loaded for its name and icon. The item text is the
                        // name followed by "...", and the full path is kept in Tag for the shared
                        // click handler.
                        mgt = new TaskTemplateManagement(templateFile, new TaskIcons(taskReg));
                        submenu = new ToolStripMenuItem(mgt.Name + "...");
                        submenu.Image = mgt.TemplateIcon.ToBitmap();
                        submenu.Tag = templateFile;
                        submenu.Click += new EventHandler(OnTaskTemplateItemClicked);
                        menu.DropDownItems.Add(submenu);
                        }

                    // A category with no templates adds no submenu.
                    if (menu.DropDownItems.Count > 0)
                        tsiTasksTaskTemplates.DropDownItems.Add(menu);
                    }

                //---- -------- -------- ------
                // Add the templates in the root Task Templates folder
                //---- -------- -------- ------

                TaskTemplateUtilities.EnumerateTemplatesFullPath(TaskTemplateUtilities.TaskTemplatesDirectory, out templateFiles);
                // Templates directly in the root templates folder follow the category submenus as
                // plain items, built the same way.
                foreach (string templateFile in templateFiles)
                    {
                    mgt = new TaskTemplateManagement(templateFile, new TaskIcons(taskReg));
                    submenu = new ToolStripMenuItem(mgt.Name + "...");
                    submenu.Image = mgt.TemplateIcon.ToBitmap();
                    submenu.Tag = templateFile;
                    submenu.Click += new EventHandler(OnTaskTemplateItemClicked);

                    tsiTasksTaskTemplates.DropDownItems.Add(submenu);
                    }

                //---- -------- -------- ------
                // If we only have the separator and template manager menu items
                // then hide the separator
                if (tsiTasksTaskTemplates.DropDownItems.Count == 2)
                    tsiTasksTaskTemplates.DropDownItems[1].Visible = false;
                }
            }

        /// <summary>
        /// Make sure there are no empty submenus or
        /// empty menus.
        /// </summary>
        private void CleanTaskMenu()
            {
            //---- -------- ------ ------
            // First walk each menu and submenu cleaning up
            // extra separators and empty submenus
            //---- -------- ------ ------

            bool skip = true;
            // Only the top level of the Tasks drop-down is walked. Because skip starts true, a
            // leading separator is hidden. Example: [Sep, Data(3 items), Sep, Sep, Empty(0 items),
            // Sep, Graph] shows Data, the second Sep and Graph, and hides the rest.
            foreach (ToolStripItem menu in tsbTasks.DropDownItems)
                {
                // Every item is made visible first, so an item hidden by an earlier call returns
                // once it has contents.
                menu.Visible = true;

                //---- -------- ------ ------
                // If there are many sequential separators
                // skip them. If there is a second separator
                // that is not preceeded by another menu
                // item, skip it by turning off Visible
                //---- -------- ------ ------
                if (menu is ToolStripSeparator)
                    {
                    // A separator after a visible menu item stays shown, including one at the very
                    // end; only leading separators and those not preceded by a visible menu item
                    // are hidden.
                    if (skip)
                        menu.Visible = false;
                    else
                        skip = true;
                    }

                //---- -------- ------ ------
                // If the submenu item has no submenu items
                // then don't make it visible
                // Otherwise, set the skip flag so the next
                // separator can be made visible
                //---- -------- ------ ------
                else if (menu is ToolStripMenuItem)
                    {
                    ToolStripMenuItem submenu = menu as ToolStripMenuItem;
                    // A menu item counts as filled if it has children or a non-null Tag. Hidden
                    // items leave skip unchanged, so a separator that follows only hidden items is
                    // also hidden. Items that are neither separators nor menu items stay visible
                    // and do not touch skip.
                    if (submenu.Tag == null && submenu.DropDownItems.Count == 0)
                        submenu.Visible = false;
                    else
                        skip = false;
                    }
                }
            }

        #endregion
        #endregion

        #region Process toolstrip events

        #region Menu state

        /// <summary>
        /// tsbPrint follows whether the active view has print commands. With toolbarOnly set, the
        /// File menu's page setup, preview and print items are left unchanged.
        /// </summary>
        private void _UpdatePrintCommands(IPrintCommands commands, bool toolbarOnly)
            {
            bool canPrint = commands != null;
            tsbPrint.Enabled = canPrint;
            if (toolbarOnly)
                return;
            tsiFilePageSetup.Enabled = canPrint;
            tsiFilePrintPreview.Enabled = canPrint;
            tsiFilePrint.Enabled = canPrint;
            }

        // Shows the Send To items that the active element (or the active view) can do.
        private void _UpdateSendToCommands(ISendToCommands commands)
            {
            // With no active element but a view offering send-to commands, each item depends only
            // on its target application being available. With an element, that element's own
            // CanSendTo flag must also hold. E-mail additionally needs mail support and the
            // FILE_SENDMAIL right.
            Element el = ActiveElement;
            bool hasTarget = el != null || commands != null;
            tsiFileSendToWord.Visible = hasTarget && (el == null || el.CanSendToWord) && OfficeEnvironment.Word.IsAvailable;
            tsiFileSendToExcel.Visible = hasTarget && (el == null || el.CanSendToExcel) && OfficeEnvironment.Excel.IsAvailable;
            tsiFileSendToPowerPoint.Visible = hasTarget && (el == null || el.CanSendToPowerPoint) && OfficeEnvironment.PowerPoint.IsAvailable;
            tsiFileSendToSystemViewer.Visible = hasTarget && (el == null || el.CanSendToSystemViewer);
            tsiFileSendToEmail.Visible = hasTarget && (el == null || el.CanSendToMailRecipient)
                && SharedEnvironment.IsMailAvailable && ActionProxy.IsAuthorized(eProgID.FILE_SENDMAIL);
            // Sending as a step needs an active element; view commands alone do not show it.
            tsiFileSendToEmailAsStep.Visible = el != null && el.CanSendToAsStep;
            // JMP appears only for ShortCutToData or OMData elements when the user is authorized.
            // Enabled is set separately, so the item can be visible but disabled when JMP is not
            // installed.
            tsiFileSendToJmp.Visible = (el is ShortCutToData || el is OMData) && ActionProxy.IsAuthorized(eProgID.kProgID_SendToJmp);
            tsiFileSendToJmp.Enabled = JmpInstallation.IsJmpAvailable();
            // Sending the whole project depends on an open project and mail, not on the active
            // element.
            tsiFileSendToSendProjectAsEmail.Visible = project != null && SharedEnvironment.IsMailAvailable;
            }

        // The project-wide File items: they need an open project and the rights to save it.
        private void _UpdateFileItems()
            {
            bool loaded = project != null;
            // Either the normal right or the local-copy right is enough to allow saving.
            bool canSaveProject = ActionProxy.IsAuthorized(eProgID.ProjectSave) || ActionProxy.IsAuthorized(eProgID.ProjectSaveLocalCopy);
            bool canSaveProjectAs = ActionProxy.IsAuthorized(eProgID.ProjectSaveAs) || ActionProxy.IsAuthorized(eProgID.ProjectSaveAsLocalCopy);
            // Without a project the label is empty, so the Run and Schedule texts are formatted
            // with an empty name.
            string projectName = loaded ? project.Label : string.Empty;

            tsiFileCloseProject.Enabled = loaded;
            tsiFileSaveProject.Enabled = loaded && canSaveProject;
            // The toolbar save button copies the menu item's state, so this line must stay after
            // that item is set.
            tsbSaveProject.Enabled = tsiFileSaveProject.Enabled;
            tsiFileSaveProjectAs.Enabled = loaded && canSaveProjectAs;
            tsiFileImportData.Enabled = loaded;
            tsiFileRun.Enabled = loaded;
            tsiFileRun.Text = string.Format(_MenuText("File.Run.Format"), projectName);
            tsiFileSchedule.Enabled = loaded;
            tsiFileSchedule.Text = string.Format(_MenuText("File.Schedule.Format"), projectName);
            tsiFilePublish.Enabled = loaded;
            tsiFileProjectProperties.Enabled = loaded;
            tsiFileExport.Enabled = loaded;
            tsiFileSendToSendProjectAsEmail.Enabled = loaded;
            }

        // The File items that act on the active element: save, save as, export and e-mail as a step.
        private void _UpdateFileItemsForActiveElement()
            {
            // Save and Save As need an element that implements ISaveable and reports CanSave or
            // CanSaveAs. Export needs IExportable, and export as a step also needs
            // CanExportAsStep.
            Element el = ActiveElement;
            ISaveable saveable = el as ISaveable;
            tsiFileSave.Enabled = saveable != null && saveable.CanSave;
            tsiFileSaveAs.Enabled = saveable != null && saveable.CanSaveAs;
            tsiFileExportExport.Enabled = el is IExportable;
            tsiFileExportExportAsStep.Enabled = el is IExportable && el.CanExportAsStep;
            tsiFileSendToEmailAsStep.Enabled = el != null && el.CanSendToAsStep;
            }

        /// <summary>
        /// Run items follow CanRunAllCode and CanRunSelectedCode. Server selection and analysis are
        /// allowed only for a code task.
        /// </summary>
        private void _UpdateProgramItemsForActiveElement()
            {
            tsiProgramRun.Enabled = CanRunAllCode();
            tsiProgramRunSelection.Enabled = CanRunSelectedCode();
            tsiProgramSelectServer.Enabled = ActiveElement is CodeTask;
            tsiProgramAnalyze.Enabled = ActiveElement is CodeTask;
            }

        private void _UpdateProgramCommands(ICodeCommands commands)
            {
            // Without code commands, every macro, abbreviation, keyboard and split item is
            // disabled, and the style falls back to None.
            bool hasCommands = commands != null;
            tsiProgramMacrosRecordNew.Enabled = hasCommands && commands.CanRecordNewMacro;
            tsiProgramMacrosStopRecording.Enabled = hasCommands && commands.CanStopRecordingMacro;
            tsiProgramMacrosRunMacros.Enabled = hasCommands;
            tsiProgramMacrosMacros.Enabled = hasCommands;
            tsiProgramAddAbbreviation.Enabled = hasCommands;
            tsiProgramShowKeyboardBindings.Enabled = hasCommands;
            tsiProgramSplit.Enabled = hasCommands;
            CodeCommandSplitStyle style = hasCommands ? commands.SplitStyle : CodeCommandSplitStyle.None;
            // Exactly one of the four split items ends up checked: the one equal to style, which
            // is None when there are no commands.
            tsiProgramSplitNone.Checked = style == CodeCommandSplitStyle.None;
            tsiProgramSplitStacked.Checked = style == CodeCommandSplitStyle.Stacked;
            tsiProgramSplitSideBySide.Checked = style == CodeCommandSplitStyle.SideBySide;
            tsiProgramSplitBoth.Checked = style == CodeCommandSplitStyle.Both;
            }

        // The Edit menu and tool bar follow the focused view's command interfaces.
        private void _UpdateAllEditCommands()
            {
            IEditCommands edit = ActiveEditCommands;
            bool canEdit = edit != null;
            // The array holds menu and toolbar pairs so both parts switch together from one flag.
            foreach (ToolStripItem item in new ToolStripItem[] { tsiEditUndo, tsbUndo, tsiEditRedo, tsbRedo, tsiEditCut, tsbCut,
                tsiEditCopy, tsbCopy, tsiEditDelete, tsbDelete, tsiEditSelectAll, tsiEditGoTo })
                item.Enabled = canEdit;
            // Delete is set again after the loop so it also works when the project tree or process
            // flow has focus, without edit commands. If this line ran before the loop, the loop
            // would overwrite it.
            tsiEditDelete.Enabled = tsbDelete.Enabled = canEdit || ControlWithFocus == prjTreeView || ControlWithFocus == pcsFlowView;
            // Each && stops before edit is dereferenced when there are no edit commands.
            tsiEditFind.Enabled = canEdit && edit.CanFind;
            tsiEditReplace.Enabled = canEdit && edit.CanReplace;
            tsiEditFormatCode.Enabled = canEdit && edit.CanFormatCode;

            // Expand and collapse need code commands, and the row, column and protect items need
            // data commands, each checked apart from edit commands.
            bool hasCode = ActiveCodeCommands != null;
            tsiEditExpandAll.Enabled = hasCode;
            tsiEditCollapseAll.Enabled = hasCode;

            bool hasData = ActiveDataCommands != null;
            tsiEditRows.Enabled = hasData;
            tsiEditColumns.Enabled = hasData;
            tsiEditProtectData.Enabled = hasData;

            SubmitableElement se = ActiveElement as SubmitableElement;
            // hasCondition holds only for a submitable element in an open project for which
            // DecisionManager returns a decision. Add is offered only while none exists, and edit
            // and remove only when one does.
            bool hasCondition = se != null && project != null && project.DecisionManager.GetDecisionForElement(se) != null;
            tsiEditCondition.Enabled = se != null;
            tsiEditConditionAdd.Enabled = se != null && !hasCondition;
            tsiEditConditionEdit.Enabled = hasCondition;
            tsiEditConditionRemove.Enabled = hasCondition;
            }

        private void _UpdatePasteButton()
            {
            // The menu item copies the toolbar button, so the button must be set first.
            tsbPaste.Enabled = ActiveEditCommands != null;
            tsiEditPaste.Enabled = tsbPaste.Enabled;
            }

        // The OLAP items work on the active cube view; the pairs show the state they switch to, the checks what it shows.
        private void _UpdateCubeCommands(IMDDBCommands commands)
            {
            bool hasCube = commands != null;
            // Every non-separator OLAP item is enabled or disabled together first; the lines after
            // this override particular items.
            foreach (ToolStripItem item in tsiTasksOlap.DropDownItems)
                if (!(item is ToolStripSeparator))
                    item.Enabled = hasCube;
            bool tiled = hasCube && commands.IsTiled;
            // Without a cube, tiled is false and synchronized is true, so Tile Views and
            // Desynchronize Views are shown. In each pair exactly one item is visible.
            bool synchronized = !hasCube || commands.IsSynchronized;
            tsiTasksOlapTileViews.Visible = !tiled;
            tsiTasksOlapTabViews.Visible = tiled;
            tsiTasksOlapDesynchronizeViews.Visible = synchronized;
            tsiTasksOlapSynchronizeViews.Visible = !synchronized;
            tsiTasksOlapBack.Enabled = hasCube && commands.CanGoBack;
            tsiTasksOlapForward.Enabled = hasCube && commands.CanGoForward;
            tsiTasksOlapSort.Checked = hasCube && commands.IsSorted;
            tsiTasksOlapPivot.Checked = hasCube && commands.IsPivoted;
            // Panes are looked up by literal names, so each string must match the name the cube
            // view uses for that pane.
            tsiTasksOlapViewOptions.Checked = hasCube && commands.IsPaneShown("View Options");
            tsiTasksOlapDataDimensions.Checked = hasCube && commands.IsPaneShown("Data Dimensions");
            tsiTasksOlapCustomizedItemsAndSets.Checked = hasCube && commands.IsPaneShown("Customized Items and Sets");
            tsiTasksOlapFilters.Checked = hasCube && commands.IsPaneShown("Filters");
            tsiTasksOlapConditionalHighlights.Checked = hasCube && commands.IsPaneShown("Conditional Highlights");
            tsiTasksOlapBookmarks.Checked = hasCube && commands.IsPaneShown("Bookmarks");
            tsiTasksOlapCurrentView.Enabled = hasCube;
            }

        // The item of the current view's kind is checked (the items are named "Cube" and the kind without spaces).
        private void _UpdateNewViewCommands(IMDDBCommands commands)
            {
            // Example: a view type of "Bar Chart" checks the item named "CubeBarChart". Without
            // commands, every item is disabled and unchecked. Each entry is cast to
            // ToolStripMenuItem.
            foreach (ToolStripMenuItem item in tsiTasksOlapNewView.DropDownItems)
                {
                item.Enabled = commands != null;
                item.Checked = commands != null && item.Name == "Cube" + commands.ViewType.Replace(" ", string.Empty);
                }
            }

        private void _UpdateEditViewCommands(IMDDBCommands commands)
            {
            // Both editors need a cube view, and each is checked while its pane is shown.
            tsiTasksOlapEditViewViewEditor.Enabled = commands != null;
            tsiTasksOlapEditViewMDXEditor.Enabled = commands != null;
            tsiTasksOlapEditViewViewEditor.Checked = commands != null && commands.IsPaneShown("View Editor");
            tsiTasksOlapEditViewMDXEditor.Checked = commands != null && commands.IsPaneShown("MDX Editor");
            }

        private void _UpdateReportCommands(IMDDBCommands commands)
            {
            // Snapshot and save-as-report both need a cube view.
            tsiTasksOlapCreateReportSnapshot.Enabled = commands != null;
            tsiTasksOlapSaveAsReport.Enabled = commands != null;
            }

        // The view to synchronize the others with is listed: the active cube view's current one; without it, only the placeholder.
        private void _UpdateSynchronizeViewsCommands(object sender, EventArgs e, IMDDBCommands commands)
            {
            ToolStripMenuItem menu = sender as ToolStripMenuItem;
            // Only a menu-item sender is rebuilt; any other sender leaves things unchanged.
            if (menu == null)
                return;
            // The drop-down is rebuilt on each opening. With a cube view it gets a new item titled
            // with the view type that runs OnCubeDesynchronizeSynchronizeViews; without one it
            // gets the disabled placeholder.
            menu.DropDownItems.Clear();
            menu.DropDownItems.Add(commands == null ? tsiTasksOlapHolder : new ToolStripMenuItem(commands.ViewType, null, OnCubeDesynchronizeSynchronizeViews));
            tsiTasksOlapHolder.Enabled = commands != null;
            }

        #endregion

        private void _OnFileDropDownOpening(object sender, System.EventArgs e)
            {
            // Runs as the File menu opens, so each state reflects the active element and view at
            // that moment. Print items are refreshed in full, not toolbar-only.
            _UpdatePrintCommands(ActivePrintCommands, false);
            _UpdateSendToCommands(ActiveSendToCommands);

            // Set after the Send To items are updated, and enabled only when the Send To item has
            // drop-down items.
            tsiFileSendTo.Enabled = tsiFileSendTo.HasDropDownItems;

            _UpdateFileItems();

            _UpdateFileItemsForActiveElement();
            }

        private void _OnEditDropDownOpening(object sender, System.EventArgs e)
            {
            // Edit items are recomputed on opening; paste is handled separately by
            // _UpdatePasteButton.
            _UpdateAllEditCommands();

            _UpdatePasteButton();
            }

        private void _OnViewDropDownOpening(object sender, System.EventArgs e)
            {
            // The maximize check follows the docking manager only when one exists; otherwise it
            // keeps its previous state.
            if (dockingManager != null)
                tsiViewMaximizeWorkspace.Checked = dockingManager.WorkspaceMaximized;

            // Folders are always available; the log and macro variables need an open project.
            tsiViewGarretraFolders.Enabled = true;
            tsiViewLog.Enabled = (project != null);
            tsiViewMacroVariables.Enabled = (project != null);
            }

        private void _OnProgramDropDownOpening(object sender, System.EventArgs e)
            {
            _UpdateProgramItemsForActiveElement();

            // Server items are rebuilt from the code task's server only when the active element is
            // a code task.
            if (activeElement is CodeTask)
                _RefreshProgramSelectServerItems((activeElement as CodeTask).Server);

            // Macro and split state come from the focused code view's commands, separate from the
            // element-based items above.
            _UpdateProgramCommands(ActiveCodeCommands);
            }

        private void _OnOlapDropDownOpening(object sender, System.EventArgs e)
            {
            // Each OLAP opening handler passes the current cube commands to its update method,
            // which treats null as no cube view.
            _UpdateCubeCommands(ActiveMDDBCommands);
            }

        private void _OnOlapEditViewOpening(object sender, System.EventArgs e)
            {
            _UpdateEditViewCommands(ActiveMDDBCommands);
            }

        private void _OnOlapNewViewOpening(object sender, System.EventArgs e)
            {
            _UpdateNewViewCommands(ActiveMDDBCommands);
            }

        private void _OnOlapSynchronizeViewsOpening(object sender, System.EventArgs e)
            {
            // The sender is forwarded so the update method rebuilds the drop-down that is actually
            // opening.
            _UpdateSynchronizeViewsCommands(sender, e, ActiveMDDBCommands);
            }

        private void _OnOlapReportOpening(object sender, System.EventArgs e)
            {
            _UpdateReportCommands(ActiveMDDBCommands);
            }

        private void _OnToolsDropDownOpening(object sender, System.EventArgs e)
            {
            // Project maintenance needs a loaded project.
            tsiToolsProjectMaintenance.Enabled = IsProjectLoaded;
            // In on-demand mode the explorer is both disabled and hidden; otherwise it is enabled.
            if (!SharedEnvironment.OnDemandMode)
                tsiToolsEGExplorer.Enabled = true;
            else
                {
                tsiToolsEGExplorer.Enabled = false;
                tsiToolsEGExplorer.Visible = false;
                }

            //---- Update View Open Data
            List<Element> elements = GetElementsWithOpenData();
            // The open-data viewer is enabled only when at least one element has open data, and
            // this is recomputed on each opening.
            tsiToolsViewOpenData.Enabled = (elements.Count > 0);
            }

        private void OnProcessFlowItemClicked(object sender, System.EventArgs e)
            {
            // Process-flow items carry their element in Tag, and clicking one opens that element's
            // view. Senders that are not tool strip items, and items without a Tag, are ignored.
            ToolStripItem tsi = sender as ToolStripItem;
            if (tsi != null && tsi.Tag != null)
                {
                OpenElementView(tsi.Tag as Element);
                }
            }
        #endregion

        #endregion // Private Methods
        }
    }
