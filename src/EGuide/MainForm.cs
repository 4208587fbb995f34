using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using GARRETRA.EG.Controls;
using GARRETRA.EG.Controls.Parameters;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.Options;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.EG.ProjectElementViews;
using GARRETRA.EG.SDS.Model;
using GARRETRA.EG.SDS.Model.Proxies;
using GARRETRA.EG.SDS.Views;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.Utilities;
using GARRETRA.EG.Utilities.TaskScheduler;
using GARRETRA.SharedImages;
using GARRETRA.Shared;
using GARRETRA.Shared.Parameters;
using GARRETRA.Tasks.ImportData;

namespace GARRETRA.EG.JalraLin
{
    public sealed partial class MainForm : Form
	{
        #region Event Handlers

        /// <summary>
        /// Select the server for the current codetask
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCodeSelectServer(object sender, EventArgs e)
        {
            CodeTask codetask;

            ToolStripItem m_TSItem = (ToolStripItem)sender;
            if (m_TSItem.Tag is CodeTask)
            {
                codetask = (CodeTask)m_TSItem.Tag;
            }
            else
            {
                codetask = this.ActiveElement as CodeTask;
            }

            if (codetask != null)
            {
                ChangeServerForCodeTask(codetask);
            }
        }

        private void ChangeServerForCodeTask(CodeTask codeTask)
        {
            //We should create an instance of the object. 
            using (SelectServerDlg dlg = new SelectServerDlg())
            {
                //Pass the dialog the current server
                dlg.SelectedServer = codeTask.Server;
                //Show the dialog.
                if (DialogResult.OK == dlg.ShowDialog())
                {
                    //If the user selected a new server, set it on the code task.
                    codeTask.Server = dlg.SelectedServer;
                }
            }
        }

        private void RunProject()
        {
            if (this.project != null)
            {
                GARRETRA.EG.ProjectElements.Element previousActiveElement = this.pcsFlowView.ActiveElement;
                this.pcsFlowView.ActiveElement = this.project;
                this.pcsFlowView.Run();
                this.pcsFlowView.ActiveElement = previousActiveElement;
            }
        }

        private void RunAllCodeInSelectedTasks()
        {
            if (this.project != null)
            {
                this.pcsFlowView.Run();
            }
        }

        private void RunSelectedCode()
        {
            ElementView eView = this.ControlWithFocus as ElementView;

            if (this.ControlWithFocus is ICodeCommands)
            {
                ICodeCommands codeCommands = this.ControlWithFocus as ICodeCommands;

                if (codeCommands != null && eView != null && codeCommands.CanRunSelection)
                {
                    string selectedCode = codeCommands.RunSelection;

                    GARRETRA.EG.ProjectElements.Element ele = eView.Element;
                    
                    if (ele is GARRETRA.EG.ProjectElements.CodeTask)
                    {
                        GARRETRA.EG.ProjectElements.CodeTask codeTask = (GARRETRA.EG.ProjectElements.CodeTask)ele;
                        bool ctLocked = false;

                        try
                        {
                            codeTask.BeginTask();
                            ctLocked = true;

                            GARRETRA.EG.ProjectElements.CodeTask runningCodeTask = PrepareToRunElement(codeTask, true, null) as GARRETRA.EG.ProjectElements.CodeTask;

                            try
                            {
                                if (runningCodeTask != null)
                                {
                                    foreach (ContentPanel panel in AllContentPanels)
                                    {
                                        panel.RemoveOutputDataPanels();
                                    }

                                    if ((runningCodeTask != codeTask) && (runningCodeTask.SubmitString != selectedCode))
                                    {
                                        runningCodeTask.SubmitString = selectedCode;
                                    }

                                    Submitter.SubmitSelected(runningCodeTask, this.project, selectedCode);
                                }
                            }
                            catch (JobManagement.JobException ex)
                            {
                                string errorMessage = SR.GetString("JobSubmitError");
                                errorMessage += System.Environment.NewLine;
                                errorMessage += ex.Message;

                                GARRETRA.EG.Utilities.EGMessageBox.Show(errorMessage);
                            }
                            catch (System.IO.FileNotFoundException)
                            {
                                string errorMessage = SR.GetString("CodeTaskFileMissing");

                                App.ShowErrorMessage(errorMessage);
                            }
                        }
                        finally
                        {
                            if (ctLocked)
                            {
                                codeTask.EndTask();
                            }
                        }
                    }
                }
            }
        }

        private void RunCodeAuto()
        {
            ICodeCommands commands = this.ActiveCodeCommands;

            if (commands != null && commands.CanRunSelection)
            {
                RunSelectedCode();
                return;
            }
            else
            {
                RunAllCodeInSelectedTasks();
            }
        }

        private bool CanRunAllCode()
        {
            ICodeCommands commands = this.ActiveCodeCommands;

            if (commands != null)
            {
                return commands.CanRun;
            }
            else if (this.ActiveElement is SubmitableElement)
            {
                SubmitableElement submitable = (SubmitableElement)this.ActiveElement;

                if (submitable != null && submitable.CanRun)
                {
                    return true;
                }
            }

            if (this.ActiveElement is StoredProcess)
            {
                StoredProcess sp = (StoredProcess)this.ActiveElement;

                if (sp != null && sp.CanRun)
                {
                    return true;
                }
            }

            return false;
        }

        private bool CanRunSelectedCode()
        {
            EnhancedEditorView editor = this.ControlWithFocus as EnhancedEditorView;

            if (editor != null && editor.CanRunSelection)
            {
                return true;
            }

            return false;
        }

        private void OnMacrosRecord(object sender, System.EventArgs e)
        {
            ICodeCommands commands = this.ActiveCodeCommands;

            if (commands != null)
            {
                if (commands.CanStopRecordingMacro)
                {
                    commands.StopRecordingMacro();
                }
                else if (commands.CanRecordNewMacro)
                {
                    commands.RecordNewMacro();
                }
            }
        }

        private void OnMacrosRunMacros(object sender, System.EventArgs e)
        {
            ICodeCommands commands = this.ActiveCodeCommands;

            if (commands != null)
            {
                commands.RunMacro();
            }
        }

        private void OnMacrosMacros(object sender, System.EventArgs e)
        {
            ICodeCommands commands = this.ActiveCodeCommands;

            if (commands != null)
            {
                commands.ShowMacros();
            }
        }

        private void OnProgramSplitNone(object sender, System.EventArgs e)
        {
            ICodeCommands commands = this.ActiveCodeCommands;

            if (commands != null)
            {
                commands.SplitStyle = CodeCommandSplitStyle.None;
            }
        }

        private void OnProgramSplitStacked(object sender, System.EventArgs e)
        {
            ICodeCommands commands = this.ActiveCodeCommands;

            if (commands != null)
            {
                commands.SplitStyle = CodeCommandSplitStyle.Stacked;
            }
        }

        private void OnProgramSplitSideBySide(object sender, System.EventArgs e)
        {
            ICodeCommands commands = this.ActiveCodeCommands;

            if (commands != null)
            {
                commands.SplitStyle = CodeCommandSplitStyle.SideBySide;
            }
        }

        private void OnProgramSplitBoth(object sender, System.EventArgs e)
        {
            ICodeCommands commands = this.ActiveCodeCommands;

            if (commands != null)
            {
                commands.SplitStyle = CodeCommandSplitStyle.Both;
            }
        }

        private void OnCubeDrillDown(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.DrillDown();
            }
        }

        private void OnCubeDrillUp(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.DrillUp();
            }
        }

        private void OnCubeExpand(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.Expand();
            }
        }

        private void OnCubeCollapse(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.Collapse();
            }
        }

        private void OnCubeBookmark(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.BookMark();
            }
        }

        private void OnCubePivot(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.Pivot();
            }
        }

        private void OnCubeLayout(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.Layout();
            }
        }

        private void OnCubeCreateFilter(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.Filter();
            }
        }

        private void OnCubeViewMDX(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewWithMDXEditor();
            }            
        }

        private void OnCubeCreateMeasure(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.CreateMeasure();
            }            
        }

        private void OnCubeViewGraph(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewGraph();
            }
        }

        private void OnCubeViewManager(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewCubeViewManager();
            }
        }

        private void OnCubeTable(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewTable();
            }
        }

        private void OnCubeBarChart(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewBarChart();
            }
        }

        private void OnCubeHorizontalBarChart(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewHorizontalBarChart();
            }
        }

        private void OnCubeLineChart(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewLineChart();
            }
        }

        private void OnCubePieChart(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewPieChart();
            }
        }

        private void OnCubeAreaChart(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewAreaChart();
            }
        }

        private void OnCubeTileChart(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewTileChart();
            }
        }

        private void OnCubeScatterPlotChart(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewScatterPlotChart();
            }
        }

        private void OnCubeIntelligentChart(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewIntelligentChart();
            }
        }

        private void OnCubeExplorer(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewExplorer();
            }
        }

        private void OnCubeESRIMap(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewESRIMap();
            }
        }

        private void OnCubeDesynchronizeSynchronizeViews(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;
            if (commands != null)
            {
                commands.DesynchronizeSynchronizeViews(sender, e);
            }
        }

        private void OnCubeTileTabViews(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;
            if (commands != null)
            {
                commands.ViewTileTabViews(sender, e);
            }
        }

        private void OnCubeBack(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.GoBack();
            }
        }

        private void OnCubeForward(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.GoForward();
            }
        }

        private void OnCubeViewWithViewEditor(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewWithViewEditor();
            }
        }

        private void OnCubeViewWithMDXEditor(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewWithMDXEditor();
            }
        }

        private void OnCubeSort(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.Sort();
            }        
        }

        private void OnCubeCreateReportSnapshot(object sender, System.EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.CreateReportAsSnapshot(sender, e);
            }
        }

        private void OnCubeSaveAsReport(object sender, System.EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.SaveAsReport(sender, e);
            }
        }

        private void OnCubeCreateSlice(object sender, System.EventArgs e)
        {
            CreateSliceRequest();
        }

        private void OnCubeViewOptions(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewOptions();
            }
        }

        private void OnCubeDataDimensions(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewDataDimensions();
            }
        }

        private void OnCubeCustomizedItemsAndSets(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewCustomizedItemsAndSets();
            }
        }

        private void OnCubeFilters(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewFilters();
            }
        }

        private void OnCubeConditionalHighlights(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewConditionalHighlights();
            }
        }

        private void OnCubeBookmarks(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                commands.ViewBookmarks();
            }
        }

        #endregion

        #region Scheduling Task Handlers

        /// <summary>
        /// Attempt to start the scheduler service.
        /// Returns true if the service is running when complete. False otherwise.
        /// </summary>
        /// <returns></returns>
        private bool StartScheduler()
        {
            bool bSchedulerStarted = false;

            // This may be the first time we have tried to schedule since restart, check scheduler status
            try
            {
                Scheduler.StartSchedulerService();
                bSchedulerStarted = true;
            }
            catch (SchedulerException expSch)
            {
                if (expSch.ServiceStatus == Service_Status.SERVICE_PAUSED)
                {
                    string message = SR.GetString("SchedulerPausedWarning");
                    string title = SR.GetString("Warning");

                    DialogResult rc = MessageBox.Show(this, message, title, MessageBoxButtons.YesNo);

                    if (rc == DialogResult.Yes)
                    {
                        bSchedulerStarted = true;
                    }
                }
                else
                {
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        MessageBox.Show(this, expSch.Message);
                    }

                    string message = SR.GetString("SchedulerNotStartedError");

                    MessageBox.Show(this, message);
                }
            }

            return bSchedulerStarted;
        }

        #endregion

        #region Open Element Handling - Indeterminate

        private void OnDocumentBuilderOpen(DocBuilderElement dbe)
        {
            if (dbe == null)
            {
                throw new NullReferenceException("DocBuilderElement is null");
            }

            // Capture the current element in case we need to rollback.
            DocBuilderElement clonedDbe = (DocBuilderElement)dbe.Clone();

            using (DocBuilderDialog dlgDocBuilder = new DocBuilderDialog(dbe, project))
            {
                if (DialogResult.OK == dlgDocBuilder.ShowDialog())
                {
                    project.UpdateShortcutAssociations(dbe);
                    dbe.OnReloadView(EventArgs.Empty);
                }
                else
                {
                    dbe.Rollback(clonedDbe);
                    dbe.OnUpdateView(EventArgs.Empty);
                }
            }

            clonedDbe.Dispose();
        }

        #endregion

        #region Scheduling Task Handlers

        /// <summary>
        /// Schedule the active process flow.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnScheduleProcessFlow(object sender, EventArgs e)
        {
            //We can not schedule the tree, or a content view.
            GARRETRA.EG.ProjectElements.Element element = this.pcsFlowView.ActiveFlow;

            if (element != null)
            {
                OnScheduleElement(element);
            }
        }

        private void OnScheduleElement(GARRETRA.EG.ProjectElements.Element ele)
        {
            //We should make sure the currentproject has a destination.
            while (project.Decoder == null || !project.IsLocal)
            {
                if (ActionProxy.IsAuthorized(eProgID.SaveProject))
                {
                    string message = SR.GetString("ProjectNotSaved");
                    DialogResult rc = EGMessageBox.DoNotShowAgain(
                        message,
                        this,
                        message,
                        appName,
                        MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Warning);

                    if (rc != DialogResult.OK)
                    {
                        return;
                    }

                    if (!this.SaveAsProject(true))
                    {
                        return;
                    }
                }
                else
                {
                    string message = SR.GetString("ProjectNotSavedAndNotAuthorizedToSave");
                    EGMessageBox.Show(message, null, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    return;
                }
            }

            //Start the scheduler windows service
            if (StartScheduler())
            {
                //Start the try and catch.
                if ((ele.Type == ElementType.PROGRAM) || (ele.Type == ElementType.STOREDPROC))
                {
                    try
                    {
                        bool hasContainer = false;

                        // It is not too late to set the active element yet and make sure it becomes active element after we create new container to save this scheduler.
                        // Otherwise it will become the new container when we call "ProjectCollection.AddElement" function because we set the container be the active element if no container is selected before saving.
                        GARRETRA.EG.ProjectElements.Element activeElement;
                        activeElement = this.ActiveElement == null ? this.ActiveContainer : this.ActiveElement;


                        ContainerElement conTaskContainer = project.GetDefaultContainer(ContainerType.SCHEDULES);

                        if (conTaskContainer == null)
                        {
                            conTaskContainer = project.AddContainer(ContainerType.SCHEDULES);

                            if (conTaskContainer != null)
                            {
                                // If the container was created change the active element back to what it
                                // was before.
                                hasContainer = true;
                                SelectElement(activeElement);
                            }
                        }

                        string schName = project.GetDefaultScheduleName(ele);
                        ScheduleElement schEle = new ScheduleElement(schName, ele, project);

                        schEle.Container = conTaskContainer.ID;

                        if (schEle.OpenNew(this.Handle))
                        {
                            if (!schEle.IsScheduled)
                            {
                                string warningMsg = SR.GetString("NoTriggersWarning");
                                string warnTitle = string.Format(warningMsg, this.project.Label);
                                DialogResult result = System.Windows.Forms.MessageBox.Show(this, warnTitle, appName, MessageBoxButtons.YesNo);

                                if (result == DialogResult.Yes)
                                {
                                    schEle.CleanUp(true, true);

                                    if (hasContainer)
                                    {
                                        // Delete the container only if it was added by the wizard.
                                        project.DeleteItemNoPrompt(conTaskContainer);
                                    }
                                    SelectElement(activeElement);

                                    return;
                                }
                            }
                            project.AddElement(schEle);
                            SelectElement(activeElement);
                        }
                        else
                        {
                            // Wizard was cancelled, delete temp schedule file.
                            schEle.CleanUp(true, true);

                            if (hasContainer)
                            {
                                // Delete the container only if it was added by the wizard.
                                project.DeleteItemNoPrompt(conTaskContainer);
                            }
                            SelectElement(activeElement);
                        }
                    }
                    catch (ElementException ee)
                    {
                        MessageBox.Show(this, ee.Message, appName);
                    }
                }
            }
        }

        #endregion

        #region Open Data Dialog Handling

        private void OnViewOpenData(object sender, EventArgs e)
        {
            List<Element> lstElements = GetElementsWithOpenData();

            if (lstElements.Count > 0)
            {
                ViewOpenDataDlg dlg = new ViewOpenDataDlg(lstElements);
                dlg.CloseDataElement += new EventHandler(OnCloseData);
                dlg.ShowDialog(this);
                dlg.CloseDataElement -= new EventHandler(OnCloseData);
            }
        }

        private List<Element> GetElementsWithOpenData()
        {
            List<Element> lstElements = new List<Element>();

            foreach (ContentPanel panel in AllContentPanels)
            {
                foreach (ContentViewPanel viewPanel in panel.VisiblePanels)
                {
                    if (DoesElementHaveOpenData(viewPanel.Element))
                    {
                        if (! lstElements.Contains(viewPanel.Element))
                        {
                            lstElements.Add(viewPanel.Element);
                        }
                    }
                }
            }

            foreach (ContentViewPanel viewPanel in m_CachedViewPanels)
            {
                if (DoesElementHaveOpenData(viewPanel.Element))
                {
                    if (! lstElements.Contains(viewPanel.Element))
                    {
                        lstElements.Add(viewPanel.Element);
                    }
                }
            }

            return lstElements;
        }

        private bool DoesElementHaveOpenData(Element e)
        {
            if (e == null)
            {
                return false;
            }

            Element shrtDataRef = e;

            if (e is ShortCutToData)
            {
                shrtDataRef = ((ShortCutToData)e).ReferenceElement;
            }

            if (shrtDataRef is ICanBeInputData && ! (shrtDataRef is Cube)) // Cube is a ICanBeInputData to support MDDBCommands.UpdateData
            {
                ICanBeInputData d = shrtDataRef as ICanBeInputData;
                return (d.IsOpen);
            }

            return false;
        }

        #endregion

        #region Options Dialog Handling

        private void OnShowOptionsDialog(object sender, EventArgs e)
        {
            ShowOptions(typeof(GARRETRA.EG.Options.Forms.OptionsGeneralPanel));
        }

        #endregion

        #region Macro Manager Dialog
        private void ShowMacroManager(Form parentWindow, GARRETRA.EG.Controls.Parameters.LoadValueOptionType optypes)
        {
            if (project == null)
                return;

            if (parentWindow == null)
                parentWindow = this;

            MacroManager mgr = new MacroManager(project.Parameters, options.ShowColAsLabels, new BrowseForDataSource(BrowseInputData));
            mgr.GetValuesMethod = new GetValuesCallback(GetMacroManagerValues);
            if ((optypes & LoadValueOptionType.File) == LoadValueOptionType.File)
            {
                System.Drawing.Icon icon = Images.GetIcon(Images.IMAGEID.GenericDataset_16, 16, 16);
                GetValuesOption openfile = new GetValuesOption(SR.GetString("FOD.OpenLocalFile.Title"), icon, LoadValueOptionType.File);
                mgr.AddLoadOption(openfile);
            }
            if ((optypes & LoadValueOptionType.Server) == LoadValueOptionType.Server)
            {
                System.Drawing.Icon icon = Images.GetIcon(Images.IMAGEID.GARRETRADataBase_16, 16, 16);
                GetValuesOption openfile = new GetValuesOption(SR.GetString("LoadValueOption.GARRETRAServer"), icon, LoadValueOptionType.Server);
                mgr.AddLoadOption(openfile);
            }
            if ((optypes & LoadValueOptionType.Project) == LoadValueOptionType.Project)
            {
                System.Drawing.Icon icon = project.IconSmall;
                GetValuesOption openfile = new GetValuesOption(SR.GetString("LoadValueOption.Project"), icon, LoadValueOptionType.Project);
                mgr.AddLoadOption(openfile);
            }

            mgr.ShowDialog((IWin32Window)parentWindow);
        }

        /// <summary>
        /// Runs the import task for the given local file and returns the imported data,
        /// or null if nothing was imported.
        /// </summary>
        /// <param name="dec"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        private ICanBeInputData ImportLocalFile(DNADecoder dec, IWin32Window owner)
        {
            DNADecoder dataDecoder = ImportDataModel.RunImportTask(dec, owner);

            if (dataDecoder != null)
            {
                Data data = new Data(dataDecoder);
                if (!data.Exists())
                {
                    EGMessageBox.Show(owner, SR.GetString("ImportFailed"));
                    return null;
                }
                return (ICanBeInputData)data;
            }
            return null;
        }

        internal bool BrowseInputData(System.Windows.Forms.Form parentForm, string strTitle, string settingsKey, out string server, out string libref, out string dataset, out string sbip, out string label)
        {
            sbip = string.Empty;

            try
            {
                //Show the File Selection Dialog
                AddDataNamespace openMethod = AddDataNamespace.CreateNew;
                string openPath = string.Empty;
                
                //get label, too
                List<string> labels;
                ICanBeInputData[] selections = FileDialogHelper.ShowFileOpenDialog(this, null, project, false, false, strTitle, ref openPath, ref openMethod,
                                                                                    settingsKey, ImportLocalFile, out labels);

                bool selectionsOK = null != selections && 1 == selections.Length;
                if (selectionsOK && string.IsNullOrEmpty(selections[0].Server))
                {
                    selections[0].GetOpenDataAccessor();
                }


                if (selectionsOK && false==string.IsNullOrEmpty(selections[0].Server))
                {
                    var dataModel = selections[0].DataModel as DataSourceManager;

                    label = (null!=labels && 0 < labels.Count) ? labels[0] : string.Empty;
                    server = selections[0].Server;
                    if ((string.IsNullOrEmpty(selections[0].Library) || string.IsNullOrEmpty(selections[0].Member)) && null != dataModel)
                    {
                        //get a libref and include it and the dataset name
                        var srv = new Broker().Root.Servers[server] as Server;
                        dataModel.AssignUniqueLibref(srv.GARRETRAWorkspace(), out libref, out dataset);
                    }
                    else
                    {
                        libref = selections[0].Library;
                        dataset = selections[0].Member;
                    }
                }
                else
                {
                    server = string.Empty;
                    libref = string.Empty;
                    dataset = string.Empty;
                    label = string.Empty;
                }
            }
            catch (ElementException ex)
            {
                label = string.Empty;
                server = string.Empty;
                libref = string.Empty;
                dataset = string.Empty;

                App.ShowErrorMessage(ex.Message);
            }

            bool standardBrowseDataSuccess = !string.IsNullOrEmpty(server) && !string.IsNullOrEmpty(libref)
                && !string.IsNullOrEmpty(dataset);
            bool browseForDatasetSuccess = !string.IsNullOrEmpty(sbip);

            if (standardBrowseDataSuccess || browseForDatasetSuccess)
                return true;
            else
                return false;
        }

        #endregion

    }
}
