/*
 * Menu, toolbar and shortcut commands of the main window are handled here. Most handlers fetch the
 * active code-editor command interface (ActiveCodeCommands) or cube-view command interface
 * (ActiveMDDBCommands) and forward the call, doing nothing when no such view is active. Code runs
 * either through pcsFlowView or by locking a CodeTask with BeginTask/EndTask and sending the
 * selected text through Submitter. Scheduling needs a saved local project and a started scheduler
 * service, and creates a SCHEDULES container on demand that is removed again if the wizard is
 * abandoned. Options, server replacement, the macro manager and data browsing build their dialogs
 * here, and help files and web pages open through OpenHelp, which turns launch failures into an
 * error message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using GARRETRA.EG.Controls;
using GARRETRA.EG.Controls.Parameters;
using GARRETRA.EG.Controls.StyleEditor;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.Options;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.EG.ProjectElementViews;
using GARRETRA.EG.SDS.Model;
using StoredProcess = GARRETRA.EG.ProjectElements.StoredProcess;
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
            // The task comes from the menu item's Tag when it holds a CodeTask, so a context-menu
            // item bound to one task acts on that task even when another element is active;
            // otherwise the active element is used.
            CodeTask codetask;

            // The sender is cast directly, so this handler expects to be wired only to
            // ToolStripItem events; any other sender type throws InvalidCastException here.
            ToolStripItem m_TSItem = (ToolStripItem)sender;
            if (m_TSItem.Tag is CodeTask)
            {
                codetask = (CodeTask)m_TSItem.Tag;
            }
            else
            {
                codetask = this.ActiveElement as CodeTask;
            }

            // Null when the Tag holds no CodeTask and the active element is not one either; the
            // command then does nothing.
            if (codetask != null)
            {
                ChangeServerForCodeTask(codetask);
            }
        }

        /// <summary>
        /// Seeds the dialog with the task's current server and writes the choice back only on OK,
        /// so Cancel or closing the dialog leaves the task unchanged.
        /// </summary>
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

        /// <summary>
        /// Runs the whole project by making the project the flow view's active element for the
        /// duration of Run, then puts the user's previous selection back so the run does not change
        /// what is selected.
        /// </summary>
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

        /// <summary>
        /// Unlike RunProject, this leaves the flow view's active element alone, so Run acts on
        /// whatever the user has selected there; nothing happens while no project is loaded.
        /// </summary>
        private void RunAllCodeInSelectedTasks()
        {
            if (this.project != null)
            {
                this.pcsFlowView.Run();
            }
        }

        /// <summary>
        /// Runs only the selected text of the focused editor. The focused control must be an
        /// ElementView and an ICodeCommands at once, report CanRunSelection, and show a CodeTask;
        /// if any of these fails the command silently does nothing.
        /// </summary>
        private void RunSelectedCode()
        {
            ElementView eView = this.ControlWithFocus as ElementView;

            if (this.ControlWithFocus is ICodeCommands)
            {
                ICodeCommands codeCommands = this.ControlWithFocus as ICodeCommands;

                if (codeCommands != null && eView != null && codeCommands.CanRunSelection)
                {
                    // The selection is read before the task is locked, so the text submitted is
                    // exactly what was selected when the command was given.
                    string selectedCode = codeCommands.RunSelection;

                    GARRETRA.EG.ProjectElements.Element ele = eView.Element;
                    
                    if (ele is GARRETRA.EG.ProjectElements.CodeTask)
                    {
                        GARRETRA.EG.ProjectElements.CodeTask codeTask = (GARRETRA.EG.ProjectElements.CodeTask)ele;
                        // Set only after BeginTask returns, so if BeginTask throws, the finally
                        // block does not call EndTask on a task that was never begun.
                        bool ctLocked = false;

                        try
                        {
                            codeTask.BeginTask();
                            ctLocked = true;

                            // PrepareToRunElement may hand back a different CodeTask from the one
                            // being edited, or null; with null nothing is submitted, but the
                            // finally block still ends the edited task.
                            GARRETRA.EG.ProjectElements.CodeTask runningCodeTask = PrepareToRunElement(codeTask, true, null) as GARRETRA.EG.ProjectElements.CodeTask;

                            try
                            {
                                if (runningCodeTask != null)
                                {
                                    // Output data panels are removed from every content panel
                                    // before the new submission, so no panel keeps showing data
                                    // left by an earlier run.
                                    foreach (ContentPanel panel in AllContentPanels)
                                    {
                                        panel.RemoveOutputDataPanels();
                                    }

                                    // The selected code is written into the running task only when
                                    // it is a separate object from the edited task, so the edited
                                    // task's own submit text is never replaced by a fragment; the
                                    // equality test skips a redundant assignment.
                                    if ((runningCodeTask != codeTask) && (runningCodeTask.SubmitString != selectedCode))
                                    {
                                        runningCodeTask.SubmitString = selectedCode;
                                    }

                                    Submitter.SubmitSelected(runningCodeTask, this.project, selectedCode);
                                }
                            }
                            catch (JobManagement.JobException ex)
                            {
                                // The job error is shown as the localized heading, a line break,
                                // then the exception's own message.
                                string errorMessage = SR.GetString("JobSubmitError");
                                errorMessage += System.Environment.NewLine;
                                errorMessage += ex.Message;

                                GARRETRA.EG.Utilities.EGMessageBox.Show(errorMessage);
                            }
                            catch (System.IO.FileNotFoundException)
                            {
                                // A missing program file gets a fixed localized message without
                                // the exception's details; exceptions other than these two
                                // propagate after the finally block has ended the task.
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

        /// <summary>
        /// Decides what Run does: when the active code view can run a selection, only the selection
        /// runs; otherwise every selected task in the flow view runs.
        /// </summary>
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

        /// <summary>
        /// When a code view is active, its CanRun is the whole answer and the active element is not
        /// looked at. Otherwise the command is enabled when the active element is a runnable
        /// SubmitableElement or a runnable StoredProcess, and disabled in every other case.
        /// </summary>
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

        /// <summary>
        /// Only a focused EnhancedEditorView with a runnable selection enables the command; any
        /// other focused control, or none, gives false.
        /// </summary>
        private bool CanRunSelectedCode()
        {
            EnhancedEditorView editor = this.ControlWithFocus as EnhancedEditorView;

            if (editor != null && editor.CanRunSelection)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// One command toggles recording: it stops a recording in progress, otherwise it starts a
        /// new one if the view allows it; when neither is allowed it does nothing.
        /// </summary>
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

        /// <summary>
        /// Macro playback and the macro list both go straight to the active code view and do
        /// nothing when no code view is active.
        /// </summary>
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

        /// <summary>
        /// The four split handlers differ only in the CodeCommandSplitStyle they set on the active
        /// code view; with no active code view the layout is left as it is.
        /// </summary>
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

        /// <summary>
        /// Every cube handler from here on forwards one call to the active cube view's
        /// IMDDBCommands and does nothing when no cube view is active.
        /// </summary>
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

        /// <summary>
        /// Calls the same ViewWithMDXEditor method as OnCubeViewWithMDXEditor, so both menu entries
        /// behave identically.
        /// </summary>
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

        /// <summary>
        /// The menu item and its event arguments are passed through, so the cube view receives the
        /// item that triggered the toggle.
        /// </summary>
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
                // Report creation also receives the originating sender and event arguments rather
                // than a plain call.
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
            // Shares its logic with CreateSliceRequest so every entry point for slicing behaves
            // the same way.
            CreateSliceRequest();
        }

        /// <summary>
        /// Makes a slice of the cube of the focused cube view (else of the active cube) and shows its settings.
        /// </summary>
        private void CreateSliceRequest()
        {
            // Selecting the focused cube view's element first means the next call, which reads
            // ActiveElement, slices the cube shown in that view rather than whatever was selected
            // before; without a focused cube view the current selection is used unchanged.
            MDDBView view = this.ControlWithFocus as MDDBView;
            if (view != null)
            {
                SelectElement(view.Element);
            }
            CreateCubeSliceFromActiveData();
        }

        /// <summary>
        /// Makes a slice of the active cube (or of the cube a selected shortcut points to), next to it, and shows its
        /// settings; it joins the project unless the dialog is cancelled.
        /// </summary>
        private void CreateCubeSliceFromActiveData()
        {
            Element active = ActiveElement;
            ShortCutToElement shortcut = active as ShortCutToElement;
            // A ShortCutToElement is resolved to the element it points to; the result must be a
            // Cube, otherwise cube is null and nothing is created.
            Cube cube = (shortcut != null ? shortcut.ReferenceElement : active) as Cube;
            if (cube != null && project != null)
            {
                // The new task goes into the container of the active element, which for a selected
                // shortcut is the shortcut's container rather than the cube's;
                // OpenExistingCubeTask makes the same call with false for an existing task.
                ShowGeneratedCodeTask(new CubeTask(cube, active.Container, project), true);
            }
        }

        /// <summary>
        /// Shows the settings of a cube slice of the project again.
        /// </summary>
        private void OpenExistingCubeTask(CubeTask task)
        {
            ShowGeneratedCodeTask(task, false);
        }

        private void OnCubeViewOptions(object sender, EventArgs e)
        {
            IMDDBCommands commands = this.ActiveMDDBCommands;

            if (commands != null)
            {
                // The cube settings pages (options, dimensions, items and sets, filters,
                // highlights, bookmarks) each open through the matching method of the active cube
                // view.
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
            // Returns true when the service starts, or when it is paused and the user chooses to
            // go on; every other failure shows an error and returns false.
            bool bSchedulerStarted = false;

            // This may be the first time we have tried to schedule since restart, check scheduler status
            try
            {
                Scheduler.StartSchedulerService();
                bSchedulerStarted = true;
            }
            catch (SchedulerException expSch)
            {
                // A paused service is not treated as an error: the user is asked, and Yes lets
                // scheduling continue with the service still paused.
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
                    // The raw exception text is shown only while a debugger is attached; users
                    // always get the localized not-started message.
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
            // Null is rejected before anything is cloned or shown.
            if (dbe == null)
            {
                throw new NullReferenceException("DocBuilderElement is null");
            }

            // Capture the current element in case we need to rollback.
            DocBuilderElement clonedDbe = (DocBuilderElement)dbe.Clone();

            // The dialog edits dbe in place. OK keeps the edits, refreshes the project's shortcut
            // associations and reloads the view; any other result restores the clone taken before
            // the dialog opened and only updates the view.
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

            // The clone is needed only for a possible rollback, so it is released once the dialog
            // has closed either way.
            clonedDbe.Dispose();
        }

        private void OnEditDocument(object sender, EventArgs e)
        {
            ToolStripItem item = sender as ToolStripItem;
            // Acts only when the menu item's Tag carries a DocBuilderElement; any other sender or
            // Tag is ignored.
            DocBuilderElement dbe = item == null ? null : item.Tag as DocBuilderElement;
            if (dbe != null)
            {
                OnDocumentBuilderOpen(dbe);
            }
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

            // ActiveFlow is null when no process flow is active in the flow view, and then nothing
            // is scheduled.
            if (element != null)
            {
                OnScheduleElement(element);
            }
        }

        private void OnToolsScheduleProject(object sender, EventArgs e)
        {
            if (project != null)
            {
                // Schedules the whole project; with no project loaded the command does nothing.
                OnScheduleElement(project);
            }
        }

        /// <summary>
        /// The loop repeats until the project has a decoder and is local, so a save that still
        /// leaves it non-local asks again. Cancelling the prompt or a failed save returns without
        /// scheduling; a user not authorized to save gets a warning and also returns.
        /// </summary>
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
                if ((ele.Type == ElementType.ROOT) || (ele.Type == ElementType.ProcessFlow))
                {
                    // Only the project root or a process flow reaches this point; any other
                    // element type returns silently after the save and scheduler steps have
                    // already run.
                    try
                    {
                        bool hasContainer = false;

                        // It is not too late to set the active element yet and make sure it becomes active element after we create new container to save this scheduler.
                        // Otherwise it will become the new container when we call "ProjectCollection.AddElement" function because we set the container be the active element if no container is selected before saving.
                        GARRETRA.EG.ProjectElements.Element activeElement;
                        // The selection is captured before any container is created so it can be
                        // put back afterwards; when nothing is active, the active container stands
                        // in.
                        activeElement = this.ActiveElement == null ? this.ActiveContainer : this.ActiveElement;


                        // An existing schedules container is reused; hasContainer is set only when
                        // one is created here, so a cancelled or discarded schedule removes only a
                        // container this method made.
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

                        // The project supplies a default schedule name for the element being
                        // scheduled.
                        string schName = project.GetDefaultScheduleName(ele);
                        ScheduleElement schEle = new ScheduleElement(schName, ele, project);

                        // The schedule belongs to the container through its ID, not through an
                        // object reference.
                        schEle.Container = conTaskContainer.ID;

                        // OpenNew runs the schedule wizard owned by this window; true means the
                        // user finished it.
                        if (schEle.OpenNew(this.Handle))
                        {
                            // A finished wizard that set no trigger leaves the schedule
                            // unscheduled; the user is asked whether to discard it.
                            if (!schEle.IsScheduled)
                            {
                                string warningMsg = SR.GetString("NoTriggersWarning");
                                // The localized warning text is a format string whose placeholder
                                // is filled with the project's label, even when a single process
                                // flow is being scheduled.
                                string warnTitle = string.Format(warningMsg, this.project.Label);
                                DialogResult result = System.Windows.Forms.MessageBox.Show(this, warnTitle, appName, MessageBoxButtons.YesNo);

                                if (result == DialogResult.Yes)
                                {
                                    // Yes discards the schedule's files, removes a container
                                    // created here and restores the selection; No falls through
                                    // and adds the schedule without triggers.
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
                            // The schedule joins the project first, then the earlier selection is
                            // restored, because adding it can change the active element.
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
                        // Element errors from any step above are shown by message; other exception
                        // types propagate to the caller.
                        MessageBox.Show(this, ee.Message, appName);
                    }
                }
            }
        }

        #endregion

        #region Open Data Dialog Handling

        private void OnViewOpenData(object sender, EventArgs e)
        {
            // Nothing is shown when no view holds open data.
            List<Element> lstElements = GetElementsWithOpenData();

            if (lstElements.Count > 0)
            {
                // A view is not closed while the dialog disables the window (Mono): the data is closed once the dialog is done.
                List<object> closed = new List<object>();
                ViewOpenDataDlg dlg = new ViewOpenDataDlg(lstElements);
                // Each close request is only recorded; the views are closed in the order requested
                // after the dialog has been disposed, and an item requested twice is passed to
                // OnCloseData twice.
                dlg.CloseDataElement += delegate(object item, EventArgs args) { closed.Add(item); };
                dlg.ShowDialog(this);
                dlg.Dispose();
                closed.ForEach(item => OnCloseData(item, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Gathers elements with open data from the visible panels of every content panel first,
        /// then from the cached view panels; the Contains check keeps each element once, in
        /// first-seen order.
        /// </summary>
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

        /// <summary>
        /// A null element has no open data. A ShortCutToData is judged by the element it refers to;
        /// if that is null, the type test below fails and the result is false.
        /// </summary>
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

            // Only input data other than a cube counts, and then its IsOpen value is the answer.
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
            // The Options command always opens on the general page.
            ShowOptions(typeof(GARRETRA.EG.Options.Forms.OptionsGeneralPanel));
        }

        /// <summary>
        /// Shows the Options dialog, one tab per page of options, opened on the page of the given type.
        /// OK writes the edited values into the options and saves them.
        /// </summary>
        private void ShowOptions(Type initialPanel)
        {
            // The dialog is built in code: one tab page per panel in the array, which here holds
            // only the general panel. The tab whose panel type equals initialPanel is selected; if
            // none matches, the first tab stays selected.
            using (Form dialog = new Form())
            {
                GARRETRA.EG.Options.Forms.OptionsGeneralPanel general = new GARRETRA.EG.Options.Forms.OptionsGeneralPanel(options);
                DialogLayout.InitDialog(dialog, "Options", 600, 540);
                TabControl pages = new TabControl();
                pages.Dock = DockStyle.Fill;
                foreach (UserControl panel in new UserControl[] { general })
                {
                    TabPage page = new TabPage(panel.Text);
                    panel.Dock = DockStyle.Fill;
                    page.Controls.Add(panel);
                    pages.TabPages.Add(page);
                    if (panel.GetType() == initialPanel)
                    {
                        pages.SelectedTab = page;
                    }
                }
                dialog.Controls.Add(pages);
                FlowLayoutPanel buttons = DialogLayout.AddButtonRow(dialog);
                // Each button carries its DialogResult, so clicking it closes the dialog with that
                // result; CancelButton and AcceptButton also map Escape and Enter to them.
                dialog.CancelButton = DialogLayout.AddButton(buttons, "Cancel", DialogResult.Cancel);
                dialog.AcceptButton = DialogLayout.AddButton(buttons, "OK", DialogResult.OK);

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The panel's values are applied before saving, so the saved options include
                    // the edits; Cancel skips both steps.
                    general.Apply();
                    SaveOptions();
                }
            }
        }

        /// <summary>
        /// The Options button of a dialog (the query builder): shows the Options dialog.
        /// </summary>
        private void ShowOptionsCallbackHandler(object sender, EventArgs e)
        {
            // Callers from other dialogs get the same Options dialog, opened on the general page.
            ShowOptions(typeof(GARRETRA.EG.Options.Forms.OptionsGeneralPanel));
        }

        #endregion

        #region Tools and Help menu handlers

        /// <summary>
        /// Tools > Document Builder: a new document of the default process flow, which joins the project when the
        /// dialog is closed with OK.
        /// </summary>
        private void OnShowDocumentBuilderDialog(object sender, EventArgs e)
        {
            // Without a default process flow there is nowhere to put the document, so the command
            // does nothing.
            ContainerElement flow = GetDefaultProcessFlow();
            if (flow == null)
            {
                return;
            }

            // The new document takes the project's default document name and the flow's ID as its
            // container; it is not in the project yet, so Cancel can dispose it without further
            // cleanup.
            DocBuilderElement dbe = new DocBuilderElement(project.GetDefaultElementName(ElementType.Document), flow.ID);
            using (DocBuilderDialog dlgDocBuilder = new DocBuilderDialog(dbe, project))
            {
                if (DialogResult.OK == dlgDocBuilder.ShowDialog(this))
                {
                    // Added to the project first, then its view is opened.
                    project.AddElement(dbe);
                    OpenElementView(dbe);
                }
                else
                {
                    dbe.Dispose();
                }
            }
        }

        /// <summary>
        /// Tools > Style Manager: the styles found (built-in and the user's), with the default one chosen; Set as Default
        /// makes the chosen one the style that new results and reports take, kept in the options.
        /// </summary>
        private void OnShowStyleManagerDialog(object sender, EventArgs e)
        {
            // The dialog starts on the style named in the options; the third argument is the
            // caption of its accept button.
            using (StyleManagerDialog dialog = new StyleManagerDialog("Style Manager", options.HtmlStyleName, "Set as &Default"))
            {
                // Only OK with a chosen style changes and saves the options; OK with no style
                // selected changes nothing.
                if (dialog.ShowDialog(this) == DialogResult.OK && dialog.SelectedStyle != null)
                {
                    options.HtmlStyleName = dialog.SelectedStyle.Name;
                    SaveOptions();
                }
            }
        }

        private void OnToolsEGExplorer(object sender, EventArgs e)
        {
            // This command always reports that the needed component is missing.
            ShowNotInstalled(sender);
        }

        /// <summary>
        /// Tells the user that the command of the menu item needs a program that is not installed with this one.
        /// </summary>
        private void ShowNotInstalled(object sender)
        {
            ToolStripItem item = sender as ToolStripItem;
            // Turns the menu text into a plain command name: "&&" becomes a placeholder, single
            // "&" mnemonics are dropped, the placeholder becomes "&", and trailing dots go.
            // Example: "Save && &Run..." becomes "Save \0 &Run...", then "Save \0 Run...", then
            // "Save & Run...", and finally "Save & Run". A sender that is not a ToolStripItem
            // gives an empty name.
            string command = item == null ? string.Empty : item.Text.Replace("&&", "\0").Replace("&", string.Empty).Replace("\0", "&").TrimEnd('.');
            EGMessageBox.Show(this, string.Format("\"{0}\" needs a component that is not installed with this program.", command),
                appName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Tools > Replace Server: the tasks of the project that run on one server are set to run on another.
        /// </summary>
        private void OnToolsProjectMaintenance(object sender, EventArgs e)
        {
            // Without a loaded project there are no tasks to change.
            if (project == null)
            {
                return;
            }

            List<SubmitableElement> tasks = new List<SubmitableElement>();
            ComboBox from = new ComboBox();
            ComboBox to = new ComboBox();
            // DropDownList lets the user pick only from the listed server names, never type one.
            from.DropDownStyle = to.DropDownStyle = ComboBoxStyle.DropDownList;
            // The From list holds each distinct server used by a submittable task in the project,
            // in first-seen order, and the tasks are kept so the replacement needs no second pass
            // over the project.
            foreach (Element element in project.GetElementList())
            {
                SubmitableElement task = element as SubmitableElement;
                if (task != null)
                {
                    tasks.Add(task);
                    if (!from.Items.Contains(task.Server))
                    {
                        from.Items.Add(task.Server);
                    }
                }
            }
            // The To list holds every server known to a new Broker, whether or not any task uses
            // it.
            foreach (Server server in new Broker().Root.Servers)
            {
                to.Items.Add(server.Name);
            }
            // With either list empty there is nothing to replace or nothing to replace it with, so
            // the user is told and nothing changes.
            if (from.Items.Count == 0 || to.Items.Count == 0)
            {
                EGMessageBox.Show(this, "The project has no task that runs on a server, or no server is defined.", appName);
                return;
            }
            // Both lists start on their first entry, so OK without any change replaces the first
            // used server with the first known server.
            from.SelectedIndex = 0;
            to.SelectedIndex = 0;

            string oldServer, newServer;
            using (Form dialog = new Form())
            {
                DialogLayout.InitDialog(dialog, "Replace Server", 380, 110);
                TableLayoutPanel grid = DialogLayout.AddGrid(dialog);
                DialogLayout.AddRow(grid, "&Replace the server:", from, false);
                DialogLayout.AddRow(grid, "&With the server:", to, false);
                FlowLayoutPanel buttons = DialogLayout.AddButtonRow(dialog);
                dialog.CancelButton = DialogLayout.AddButton(buttons, "Cancel", DialogResult.Cancel);
                dialog.AcceptButton = DialogLayout.AddButton(buttons, "OK", DialogResult.OK);
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // The choices are read inside the using block, while the combo boxes still belong
                // to the undisposed dialog.
                oldServer = (string)from.SelectedItem;
                newServer = (string)to.SelectedItem;
            }

            // Every collected task whose server string equals the old one is switched to the new
            // one; choosing the same name on both sides changes nothing.
            foreach (SubmitableElement task in tasks)
            {
                if (task.Server == oldServer)
                {
                    task.Server = newServer;
                }
            }
        }

        /// <summary>
        /// Tools > Add-In Manager: lists the installed add-ins, then builds the add-in menus again.
        /// </summary>
        private void OnToolsAddinManager(object sender, EventArgs e)
        {
            // With no task registry the list stays empty and the message says no add-ins are
            // installed.
            List<string> addIns = new List<string>();
            if (taskReg != null)
            {
                foreach (GARRETRA.Shared.AddIns.AddIn addIn in taskReg.AddIns)
                {
                    // Each add-in is listed as its name followed by its category in parentheses.
                    addIns.Add(addIn.Name + " (" + addIn.Category + ")");
                }
            }
            EGMessageBox.Show(this, addIns.Count == 0 ? "No add-ins are installed."
                : "Installed add-ins:" + Environment.NewLine + string.Join(Environment.NewLine, addIns.ToArray()),
                appName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            // The add-in menus are rebuilt once the message has been closed, whatever it listed.
            CreateTaskMenus(false, true, false);
        }

        private void OnShowHelp(object sender, EventArgs e)
        {
            // Both help commands go through OpenHelp, so a missing help system is reported instead
            // of raising.
            OpenHelp(OnlineHelp.ShowHelp);
        }

        private void OnShowSyntaxHelp(object sender, EventArgs e)
        {
            OpenHelp(OnlineHelp.ShowSyntaxHelp);
        }

        /// <summary>
        /// Help > Tutorial: opens the getting-started tutorial of the help folder.
        /// </summary>
        private void OnShowTutorial(object sender, EventArgs e)
        {
            OpenHelp(delegate
            {
                // A missing tutorial file throws FileNotFoundException with the full path;
                // OpenHelp catches it and shows that message.
                string path = Path.Combine(SharedEnvironment.HelpFolder, "Tutorial.chm");
                if (!System.IO.File.Exists(path))
                {
                    throw new FileNotFoundException("The tutorial is not installed: " + path, path);
                }
                // Process.Start opens the file with its associated program; when none is
                // registered, the resulting Win32Exception is also handled by OpenHelp.
                System.Diagnostics.Process.Start(path);
            });
        }

        private void OnShowAboutDialog(object sender, EventArgs e)
        {
            // The title is the About menu item's text with every "&" removed, and the version
            // shown is the application's ProductVersion.
            EGMessageBox.Show(this, string.Format("{0}{1}Version {2}", appName, Environment.NewLine, Application.ProductVersion),
                tsiHelpAbout.Text.Replace("&", string.Empty), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void OnShowEGHomeWebPage(object sender, EventArgs e)
        {
            // Each web-page handler passes a resource key, not an address; OpenWebPage turns the
            // key into the address.
            OpenWebPage("WebPage.EGHome");
        }

        private void OnShowEGSupportWebPage(object sender, EventArgs e)
        {
            OpenWebPage("WebPage.EGSupport");
        }

        private void OnShowStatLibraryWebPage(object sender, EventArgs e)
        {
            OpenWebPage("WebPage.StatLibrary");
        }

        private void OnShowTechSupportWebPage(object sender, EventArgs e)
        {
            OpenWebPage("WebPage.TechSupport");
        }

        private void OnShowFeedBackWebPage(object sender, EventArgs e)
        {
            OpenWebPage("WebPage.Feedback");
        }

        private void OnShowUpdatesWebPage(object sender, EventArgs e)
        {
            OpenWebPage("WebPage.Updates");
        }

        private void OnShowHotfixesWebPage(object sender, EventArgs e)
        {
            OpenWebPage("WebPage.Hotfixes");
        }

        private void OnShowGARRETRAHomeWebPage(object sender, EventArgs e)
        {
            OpenWebPage("WebPage.GarretraHome");
        }

        /// <summary>
        /// Opens the web page whose address is the SR string <paramref name="key"/>, with the system's browser.
        /// </summary>
        private void OpenWebPage(string key)
        {
            // The address is looked up inside the action, so the lookup and the launch both run
            // within OpenHelp's try block.
            OpenHelp(() => System.Diagnostics.Process.Start(SR.GetString(key)));
        }

        /// <summary>
        /// Opens a help file or web page; when it is not installed or nothing on this computer opens it, the user is told why.
        /// </summary>
        private void OpenHelp(System.Action open)
        {
            // Only FileNotFoundException, Win32Exception (no program can open the target) and
            // InvalidOperationException are caught; each is logged as a warning and shown to the
            // user, while any other exception propagates.
            try
            {
                open();
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is System.ComponentModel.Win32Exception || ex is InvalidOperationException)
            {
                _logger.Warn("OpenHelp() - Cannot open the help.", ex);
                App.ShowErrorMessage(this, ex.Message);
            }
        }

        #endregion

        #region Macro Manager Dialog
        private void ShowMacroManager(Form parentWindow, GARRETRA.EG.Controls.Parameters.LoadValueOptionType optypes)
        {
            // Nothing happens without a project, and a null parent falls back to the main window.
            if (project == null)
                return;

            if (parentWindow == null)
                parentWindow = this;

            // The manager edits the project's parameters; BrowseInputData lets a prompt pick a
            // data source and GetMacroManagerValues supplies lists of values.
            MacroManager mgr = new MacroManager(project.Parameters, options.ShowColAsLabels, new BrowseForDataSource(BrowseInputData));
            mgr.GetValuesMethod = new GetValuesCallback(GetMacroManagerValues);
            // Each flag set in optypes adds one load option, always in the order local file,
            // server, project; a flag that is missing leaves its option out.
            if ((optypes & LoadValueOptionType.File) == LoadValueOptionType.File)
            {
                System.Drawing.Icon icon = Images.GetIcon(Images.IMAGEID.GenericDataset_16, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
                GetValuesOption openfile = new GetValuesOption(SR.GetString("FOD.OpenLocalFile.Title"), icon, LoadValueOptionType.File);
                mgr.AddLoadOption(openfile);
            }
            if ((optypes & LoadValueOptionType.Server) == LoadValueOptionType.Server)
            {
                System.Drawing.Icon icon = Images.GetIcon(Images.IMAGEID.GARRETRADataBase_16, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
                GetValuesOption openfile = new GetValuesOption(SR.GetString("LoadValueOption.GARRETRAServer"), icon, LoadValueOptionType.Server);
                mgr.AddLoadOption(openfile);
            }
            if ((optypes & LoadValueOptionType.Project) == LoadValueOptionType.Project)
            {
                // The project option uses the project's own small icon rather than a shared image.
                System.Drawing.Icon icon = project.IconSmall;
                GetValuesOption openfile = new GetValuesOption(SR.GetString("LoadValueOption.Project"), icon, LoadValueOptionType.Project);
                mgr.AddLoadOption(openfile);
            }

            mgr.ShowDialog(parentWindow);
            mgr.Dispose();
        }

        private void OnToolsMacroManager(object sender, EventArgs e)
        {
            // The Tools menu offers all three sources for loading values.
            ShowMacroManager(this, LoadValueOptionType.File | LoadValueOptionType.Server | LoadValueOptionType.Project);
        }

        /// <summary>
        /// The values a prompt can take, read from a data set the user picks: a local file (imported first), a
        /// server's data, or (for the project source) the project's data. Null when cancelled or unreadable.
        /// </summary>
        private System.Data.DataTable GetMacroManagerValues(IWin32Window owner, LoadValueOptionType source)
        {
            string openPath = string.Empty;
            AddDataNamespace openMethod = AddDataNamespace.CreateNew;
            List<string> labels;
            // The dialog title follows the source: server, project, and anything else (such as
            // local file) uses the open-local-file title.
            string title = SR.GetString(source == LoadValueOptionType.Server ? "LoadValueOption.GARRETRAServer"
                : source == LoadValueOptionType.Project ? "LoadValueOption.Project" : "FOD.OpenLocalFile.Title");
            // The project is passed only for the project source, so the other sources browse
            // without it; local files go through ImportLocalFile before they are returned.
            ICanBeInputData[] selections = FileDialogHelper.ShowFileOpenDialog(owner, null, source == LoadValueOptionType.Project ? project : null,
                false, false, title, ref openPath, ref openMethod, "MacroManagerValues", ImportLocalFile, out labels);
            if (selections == null)
            {
                return null;
            }

            try
            {
                // Only the first selection is read, and only a DataSourceManager model yields a
                // table; any other model type gives null.
                DataSourceManager data = selections[0].DataModel as DataSourceManager;
                return data == null ? null : data.GetData(-1);
            }
            catch (DataModelException ex)
            {
                // A data model error is shown to the user and reported to the caller as null, the
                // same as a cancel.
                App.ShowErrorMessage(owner, ex.Message);
                return null;
            }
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
            // A null decoder means the import produced nothing, for example when it was cancelled,
            // and null is returned without a message.
            DNADecoder dataDecoder = ImportDataModel.RunImportTask(dec, owner);

            if (dataDecoder != null)
            {
                Data data = new Data(dataDecoder);
                // The import ran but no data exists, so the user is told the import failed and
                // null is returned.
                if (!data.Exists())
                {
                    EGMessageBox.Show(owner, SR.GetString("ImportFailed"));
                    return null;
                }
                return data;
            }
            return null;
        }

        /// <summary>
        /// Fills the out values from one data set the user picks and returns true when server,
        /// libref and dataset are all non-empty. sbip is only ever set to empty here, so its test
        /// below never succeeds by itself.
        /// </summary>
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

                // Exactly one selection is required; none, a cancel or a multi-selection all lead
                // to empty out values.
                bool selectionsOK = null != selections && 1 == selections.Length;
                if (selectionsOK && string.IsNullOrEmpty(selections[0].Server))
                {
                    // The selection has no server yet, so its data accessor is opened; Server is
                    // read again below instead of reusing this test, so a selection that gains a
                    // server through this call is accepted.
                    selections[0].GetOpenDataAccessor();
                }


                if (selectionsOK && false==string.IsNullOrEmpty(selections[0].Server))
                {
                    var dataModel = selections[0].DataModel as DataSourceManager;

                    // The label is the first one returned by the dialog, or empty when there is
                    // none.
                    label = (null!=labels && 0 < labels.Count) ? labels[0] : string.Empty;
                    server = selections[0].Server;
                    // When the library or member is missing and the model is a DataSourceManager,
                    // a unique libref is assigned in the named server's workspace, giving both
                    // libref and dataset; otherwise they are copied as they are, possibly empty,
                    // and then fail the final check.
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
                    // Every out value is emptied so the final check returns false.
                    server = string.Empty;
                    libref = string.Empty;
                    dataset = string.Empty;
                    label = string.Empty;
                }
            }
            catch (ElementException ex)
            {
                // An element error empties every out value and shows its message, so the method
                // returns false instead of raising.
                label = string.Empty;
                server = string.Empty;
                libref = string.Empty;
                dataset = string.Empty;

                App.ShowErrorMessage(ex.Message);
            }

            // All three parts must be non-empty; a server with no libref, for example, counts as a
            // failed browse.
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
