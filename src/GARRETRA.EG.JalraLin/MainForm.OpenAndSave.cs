/*
 * Opens and saves projects and single program elements for the main form, and builds the save
 * dialog they share. OpenExistingProject closes any current project, creates a fresh
 * ProjectCollection and wires it to the tree, flow and prompt views. It then loads the project
 * through the decoder and reports migration, load and read-only notes. On any failure it tears the
 * half-loaded project down and drops it from the recent list. SaveProject and SaveAsElement check
 * permissions and fall back to a save-as flow, and GetSaveAsPath picks the dialog's filespaces
 * from authorizations and the kind of item. While that dialog is open, HandleIsFileSaveOK uses
 * ValidateFileName to suggest shortened or numbered names for formats that limit names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Security;
using System.Text;
using System.Windows.Forms;

using GARRETRA.EG.DataAccess.OpenDialogs;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.SDS.Dialogs.ProfileManager;
using GARRETRA.EG.SDS.Metadata;
using GARRETRA.EG.SDS.Model;
using GARRETRA.EG.SDS.Model.Proxies;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.Utilities;

using GARRETRA.Shared;
using GARRETRA.Shared.Exceptions;
using GARRETRA.Shared.FileSelectionDialogs;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;

using File = System.IO.File;

namespace GARRETRA.EG.JalraLin
{
    public sealed partial class MainForm : Form
    {
        #region Project Methods

        /// <summary>
        /// Opens the project the decoder points to, replacing the current one, and returns the
        /// project field afterwards. That is the new project on success, null after a failed load,
        /// or the unchanged current project when CloseProject declines to close it.
        /// </summary>
        internal GARRETRA.EG.ProjectElements.Element OpenExistingProject(GARRETRA.Shared.DNADecoder decoder)
		{
            if (decoder == null)
                throw new ArgumentNullException("decoder");

            // Nothing is opened unless the current project closes; when CloseProject returns
            // false, the cursor, the finally block's selection work and the content drop-down
            // reset are all skipped.
            if (this.CloseProject())
            {
                // The form's cursor is saved so the finally block can restore it whatever path the
                // load takes.
                Cursor oldCursor = this.Cursor;
                try
                {
                    this.Cursor = Cursors.WaitCursor;

                    if (null != decoder)
                    {
                        m_StatusBar.MessageText = String.Format(SR.GetString("OpeningProject"), decoder.GetProperty(DNADecoder.eProperties.eDisplayName));
                        // DoEvents lets the status bar repaint with the opening message before the
                        // long load blocks the UI thread.
                        System.Windows.Forms.Application.DoEvents();

                        // The missing-default-server warning is skipped in on-demand mode and
                        // shown at most once. The flag is cleared in the finally block only when a
                        // project is left loaded, so a failed open does not repeat the warning.
                        if (!SharedEnvironment.OnDemandMode && !MetadataHelper.HaveValidDefaultServer && !_WeHaveAlreadyShownWarningAboutDefaultServer)
                        {
                            _WeHaveAlreadyShownWarningAboutDefaultServer = true;
                            DialogResult result = EGMessageBox.Show(SR.GetString("WeDontHaveADefaultServer"), SR.GetString("WeDontHaveADefaultServerTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                            // Yes opens the profile manager modally so a server can be set up
                            // before the load continues; No continues without one.
                            if (result == DialogResult.Yes)
                            {
                                using (ProfileManagerDlg dlg = new ProfileManagerDlg())
                                {
                                    dlg.ShowDialog(this);
                                }
                            }
                        }
                        try
                        {
                            // A fresh collection is handed to the copy proxy and the three views,
                            // and its events are subscribed, all before OpenProject runs, so they
                            // are in place while the project loads. Every failure path below
                            // undoes this through CleanUpAfterProject.
                            project = new ProjectCollection();
                            _datasetCopyProxy.Project = project;
                            prjTreeView.AddProject(project);
                            pcsFlowView.AddProject(project);
                            promptsListView.AddProject(project);

                            this.SubscribeToProjectCollectionEvents(project);

                            List<string> messages = null;
                            // OpenProject returns the file's version, where zero or less means the
                            // file is not a valid project; messages collects notes produced while
                            // reading.
                            double versionOpened = project.OpenProject(decoder, out messages);

                            if (versionOpened > 0)
                            {
                                // The finally block later overwrites activeContainer with the
                                // first container, or null if there is none.
                                activeContainer = pcsFlowView.ActiveContainer;

                                string appendedTitle = "";

                                StringBuilder sb = new StringBuilder();
                                // Two line breaks separate each section of the combined notice.
                                string carriageReturn = Environment.NewLine + Environment.NewLine;

                                // Versions below 4.3 get the MigrationSaveMsg text with the
                                // version formatted in; for example 4.1 adds it, while 4.3 and
                                // above add nothing.
                                if (versionOpened < 4.3)
                                {
                                    sb.Append(String.Format(SR.GetString("MigrationSaveMsg"), versionOpened) + carriageReturn);
                                
                                }

                                if (messages != null && messages.Count > 0)
                                {
                                    // At most 100 load messages are listed. With 250 messages,
                                    // entries 0 through 99 are appended, then one overflow line
                                    // formatted with 250 and 100.
                                    int max = 100;
                                    for (int i = 0; i < messages.Count && i < max; i++)
                                        sb.AppendLine(messages[i]);

                                    if (messages.Count > max)
                                    {
                                        string overFlowMessage = string.Format(System.Globalization.CultureInfo.CurrentUICulture, SR.GetString("TooManySerializationMessagesFormatted"), messages.Count, max);
                                        sb.AppendLine(overFlowMessage);
                                    }
                                    
                                    
                                }

                                // A read-only project adds a notice and a title suffix; the suffix
                                // is applied even in on-demand mode, where the notice itself is
                                // never shown.
                                if (project.IsReadOnly)
                                {
                                    string strMsg = SR.GetString("ProjectReadOnly");
                                    appendedTitle = SR.GetString("ProjectReadOnlyTitle");
                                    if (sb.Length > 0)
                                        sb.Append(carriageReturn);
                                    sb.Append(strMsg);
                                   
                                }

                                // The combined notice appears only outside on-demand mode and only
                                // when it has text. A metadata mismatch with no other notes
                                // therefore shows nothing.
                                if (!SharedEnvironment.OnDemandMode && sb.Length > 0)
                                {
                                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                                    // With a metadata mismatch the notice becomes a Yes/No
                                    // question and Yes opens the profile manager; with OK buttons
                                    // Yes never comes back, so the manager stays closed.
                                    if (project.HasMetaDataMismatch)
                                    {
                                        buttons = MessageBoxButtons.YesNo;
                                        sb.Append(carriageReturn);
                                        sb.Append(SR.GetString("OpenCMQuery"));
                                       
                                    }

                                    using (LargeMessageForm sm = new LargeMessageForm())
                                    {
                                        sm.Icon = this.Icon;
                                        sm.MessageBoxButtons = buttons;
                                        sm.Message = sb.ToString();
                                        sm.Text = appName;
                                        if (DialogResult.Yes == sm.ShowDialog(this))
                                        {
                                            using (ProfileManagerDlg dlg = new ProfileManagerDlg())
                                            {
                                                dlg.ShowDialog(this);
                                            }
                                        }
                                    }
                                }

                                // The title carries the decoder name and, for read-only projects,
                                // the read-only suffix; otherwise the suffix is empty and the
                                // title ends in a space.
                                this.Text = string.Format("{0} - {1} {2}", appName, project.Decoder.Name, appendedTitle);

                                // Only a successful load reaches the recent list, which is saved
                                // right away; every discarding path removes the decoder instead.
                                this.projectMru.Add(decoder);
                                SaveProjectMRU();

                                // process the autoexec flow in the project (if there is one)
                                ContainerElement autoexec = project.GetAutoexecProcessFlow();
                                // An autoexec process flow, if the project has one, is processed
                                // right after the open succeeds, before the finally block selects
                                // the first container.
                                if (autoexec != null)
                                {
                                    _logger.Info("OpenExistingProject() - Autoexec process flow was found.");
                                    ProcessTheAutoexecFlow(autoexec);
                                }
                            }
                            else
                            {
                                // Show an invalid project message
                                string invalidMessage = String.Format(SR.GetString("InvalidProjectFile"), decoder.DisplayName);
                                // An invalid file leaves no project behind. The views are cleaned
                                // up, the decoder leaves the recent list and the field is cleared,
                                // which also makes the finally block skip selection.
                                EGMessageBox.Show(this, invalidMessage, appName, MessageBoxButtons.OK , MessageBoxIcon.Error);
                                this.CleanUpAfterProject();
                                this.projectMru.Remove(decoder);
                                this.project = null;
                            }
                        }
                        catch (SecurityException se)
                        {
                            // A SecurityException is reported with the invalid-password text
                            // rather than its own message.
                            _logger.Error("OpenExistingProject() - Error opening project", se);
                            string invalidPassMessage = SR.GetString("InvalidProjectPassword");
                            App.ShowErrorMessage(this, invalidPassMessage);
                            this.CleanUpAfterProject();
                            this.projectMru.Remove(decoder);
                            this.project = null;
                        }
                        catch (FileNotFoundException fnfe)
                        {
                            _logger.Error("OpenExistingProject() - Error opening project", fnfe);
                            App.ShowErrorMessage(this, fnfe.Message);
                            // Only this path resets the window title to the bare application name.
                            this.Text = appName;
                            this.CleanUpAfterProject();
                            this.projectMru.Remove(decoder);
                            this.project = null;
                        }
                        catch (ElementException ee)
                        {
                            // remove decides whether the half-loaded project is discarded; an
                            // error assembling task code with file system services is shown but
                            // the project stays loaded.
                            bool remove = false;

                            // Create a message to show the user
                            _logger.Error("OpenExistingProject() - Error opening project", ee);
                            if (ee.Type == ElementExceptionType.ErrorOpeningProject)
                            {
                                App.ShowErrorMessage(this, ee.Message);
                                remove = true;
                            }
                            if (ee.Type == ElementExceptionType.ErrorAssembleTaskCodeWithFileSystemServices)
                            {
                                App.ShowErrorMessage(this, ee.Message);
                            }
                            if (ee.Type == ElementExceptionType.ErrorOpeningProjectFromRepository)
                            {
                                string message = ee.Message;
                                // For repository failures the inner ObjectNotFoundException's
                                // message is preferred when present.
                                ObjectNotFoundException onfe = ee.InnerException as ObjectNotFoundException;
                                if (onfe != null)
                                    message = onfe.Message;
                                else
                                    message = ee.Message;

                                App.ShowErrorMessage(this, message);
                                remove = true;
                            }
                            if (ee.Type == ElementExceptionType.OpenFileAsProjectFile)
                            {
                                string message = String.Format(SR.GetString("InvalidProjectFileToNew"), decoder.GetProperty(DNADecoder.eProperties.eDisplayName));
                                App.ShowErrorMessage(this, message);
                                remove = true;
                            }
                            if (remove)
                            {
                                this.CleanUpAfterProject();
                                this.projectMru.Remove(decoder);
                                this.project = null;
                            }
                            // When the file turned out not to be a project, it is discarded first
                            // and then a new project is opened, so OpenNewProject runs with
                            // project already null.
                            if (ee.Type == ElementExceptionType.OpenFileAsProjectFile)
                            {
                                // As the message says: a new project instead.
                                this.OpenNewProject();
                            }
                        }
                        catch (MetadataException me)
                        {
                            _logger.Error("OpenExistingProject() - Error opening project", me);
                            // Metadata failures show the exception's error code inside the
                            // repository error text.
                            string message = String.Format(SR.GetString("SdsRespoitoryError"), me.ErrorCode.ToString());
                            App.ShowErrorMessage(this, message);
                            this.CleanUpAfterProject();
                            this.projectMru.Remove(decoder);
                            this.project = null;
                        }
                    }
                }
                finally
                {
                    // Runs on every outcome, including exceptions not caught above: cursor and
                    // status bar are reset, and DoEvents repaints them.
                    this.Cursor = oldCursor;
                    m_StatusBar.MessageText = string.Empty;
                    System.Windows.Forms.Application.DoEvents();

                    // Only a project still loaded gets a selection: its first container if there
                    // is one, otherwise the project itself with no active container.
                    if (null != this.project)
                    {
                        GARRETRA.EG.ProjectElements.Element selectElement = null;
                        if (project.ContainerList.Count > 0)
                            selectElement = project.ContainerList[0];

                        // Each view gets SetState with null and false before its ActiveElement is
                        // set, then SetState with the chosen element and true, so the change is
                        // bracketed on both views.
                        this.pcsFlowView.SetState(null, false);
                        this.prjTreeView.SetState(null, false);

                        if (selectElement == null)
                        {
                            activeContainer = null;
                            activeElement = project;
                            selectElement = project;
                        }
                        else
                        {
                            activeContainer = selectElement;
                            activeElement = selectElement;
                        }

                        this.pcsFlowView.ActiveElement = selectElement;
                        this.prjTreeView.ActiveElement = selectElement;

                        this.prjTreeView.SetState(selectElement, true);
                        this.pcsFlowView.SetState(selectElement, true);

                        // Recovery and the process flow view are turned on only once a project is
                        // in place.
                        EnableProjectRecovery();

                        ShowProcessFlow();
                        _WeHaveAlreadyShownWarningAboutDefaultServer = false;
                    }
                    
                    // The content drop-down is reset whether or not a project is left loaded.
                    this.ResetContentDropDown(false);


                }
            }
			
			// After a failed load this is null, since every discarding path clears the field.
			return project;
		}


        /// <summary>
        /// save the current project
        /// </summary>
		private bool SaveProject()
		{
            // Returns the result of project.Save or of SaveAsProject. It returns false when there
            // is no project, when the user may not save anywhere, or when saving threw.
            bool retValue = false;
            if (null == this.project)
                return false;

            // Each right uses the specific process-flow action when that action is defined, and
            // otherwise falls back to the general file save action for the same place.
            bool canSaveToFilesystem = false;
            if (ActionProxy.ActionExists(eProgID.EGProcessFlowsSave))
                canSaveToFilesystem = ActionProxy.IsAuthorized(eProgID.EGProcessFlowsSave);
            else
                canSaveToFilesystem = ActionProxy.IsAuthorized(eProgID.EGFileSave);

            bool canSaveToServer = false;
            if (ActionProxy.ActionExists(eProgID.EGServerProcessFlowSave))
                canSaveToServer = ActionProxy.IsAuthorized(eProgID.EGServerProcessFlowSave);
            else
                canSaveToServer = ActionProxy.IsAuthorized(eProgID.EGServerFileSave);

            bool canModifyWIP = ActionProxy.IsAuthorized(eProgID.EGModifyWIP);

            // Any one of the three rights is enough to go on; with none, nothing is saved and no
            // dialog appears.
            bool canCreate = ((canSaveToFilesystem || canSaveToServer) || (canModifyWIP));
            if (!canCreate)
                return false;

            // When the user lacks the right for the decoder's type of location, the project is
            // saved to a new place through SaveAsProject; other decoder types go on to a direct
            // save.
            if (project.Decoder != null)
            {
                if (project.Decoder.Type == DNADecoder.eTypes.eFile)
                {
                    if (!canSaveToFilesystem)
                        return this.SaveAsProject(false);
                }
                else if (project.Decoder.Type == DNADecoder.eTypes.eServer)
                {
                    if (!canSaveToServer)
                        return this.SaveAsProject(false);
                }
                else if (project.Decoder.Type == DNADecoder.eTypes.eWork)
                {
                    if (!canModifyWIP)
                        return this.SaveAsProject(false);
                }
            }

            // A project with no decoder, or a read-only one, is also routed to SaveAsProject
            // instead of being written in place.
            if (project.Decoder == null)
                return this.SaveAsProject(false);

            if (project.IsReadOnly) //trying to save, but project is read only
                return this.SaveAsProject(false);

            // Cursor.Current is used here rather than the form's Cursor; it is restored in the
            // finally block.
            Cursor oldCursor = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                m_StatusBar.MessageText = string.Format(SR.GetString("ProjectSaveStatusBarMessageFmt"), project.Label);

                _logger.InfoFormat("Saving project: {0}", project.Path);
                // retValue stays false if Save throws, so the finally log records Success=False.
                retValue = project.Save();
            }
            catch (System.InvalidOperationException ioe)
            {
                // An InvalidOperationException is reported as an inaccessible path naming
                // project.Path; any other exception shows its own message.
                string errMsg = SR.GetString("ProjectSaveFailed") + " " + string.Format(SR.GetString("ProjectSaveFailedCannotAccessPath"), project.Path);
                _logger.ErrorFormat("Could not save project to {0}: {1}", project.Path, ioe.Message);
                App.ShowErrorMessage(this, errMsg);
            }
            catch (Exception ex)
            {
                string errMsg = SR.GetString("ProjectSaveFailed") + " " + ex.Message;
                _logger.ErrorFormat("Could not save project to {0}: {1}", project.Path, ex.Message);
                App.ShowErrorMessage(this, errMsg);
            }
            finally
            {
                Cursor.Current = oldCursor;
                m_StatusBar.MessageText = string.Empty;
                // The success flag is formatted with the invariant culture so the log reads the
                // same in any locale.
                _logger.InfoFormat("Project save operation complete for: {0}, Success={1}", project.Path, retValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            
            return retValue;
        }

        #endregion

        #region Save As
        /// <summary>
        /// Gets the path used in saving a new file, 
        /// plus index of the chosen filter
        /// </summary>
        /// <param name="allowSaveToProject">if true and the saving a datasource, then the option to save 
        /// it to the project as a dataset is selectable in the dialog</param>
        private SaveAsPath GetSaveAsPath(string filter, string defaultFileName, string strLabel, bool export, bool isData, bool isProject, bool isProgram, bool allowSaveToProject, ref FODType selectorType, out int selectedFilterIndex, string[] openAsDisplayNames, OpenAs[] openAsValues)
        {
            // Returns null when the dialog is not accepted, and selectedFilterIndex stays 0 in
            // that case.
            SaveAsPath path = null;
            selectedFilterIndex = 0;

            // Dots are replaced first, so a label like "a.b/c" becomes "a_b/c" and then "a_b_c"
            // after the reserved characters below. A null name gives an empty StringBuilder and so
            // an empty default.
            if (defaultFileName != null)
                defaultFileName = defaultFileName.Replace('.', '_');

            StringBuilder sbTemp = new StringBuilder(defaultFileName);
            sbTemp = sbTemp.Replace('\\', '_');
            sbTemp = sbTemp.Replace('/', '_');
            sbTemp = sbTemp.Replace(':', '_');
            sbTemp = sbTemp.Replace('*', '_');
            sbTemp = sbTemp.Replace('?', '_');
            sbTemp = sbTemp.Replace('"', '_');
            sbTemp = sbTemp.Replace('<', '_');
            sbTemp = sbTemp.Replace('>', '_');
            sbTemp = sbTemp.Replace('|', '_');
            sbTemp = sbTemp.Replace(';', '_');

            defaultFileName = sbTemp.ToString();

            // The dialog keeps its own settings in a file under the application data folder.
            string settingsFile = SharedEnvironment.ApplicationDataFolder + "\\" + FileSaveDialog.SettingsFileName;
            using (FileSaveDialog sd = new FileSaveDialog(settingsFile))
            {
                // The plain file rights govern the generic case; the server one is also denied in
                // OnDemandForProsMode when the filter is the web-programs filter.
                bool allowLocalFilespaceFlow = ActionProxy.IsAuthorized(eProgID.EGFileSave);
                bool allowServerFilespaceFlow = ActionProxy.IsAuthorized(eProgID.EGServerFileSave) && !(SharedEnvironment.OnDemandForProsMode && filter == GARRETRA.Shared.FODFilters.Filter(GARRETRA.Shared.Filters.ForProsWebProgs, false));
                bool allowWipSaveAsProject = ActionProxy.IsAuthorized(eProgID.EGModifyWIP);

                // Projects, programs and data each check their own action when it is defined, and
                // otherwise fall back to the general local or server file save action.
                bool allowLocalSaveAsProject = false;
                if (ActionProxy.ActionExists(eProgID.EGProcessFlowsSave))
                    allowLocalSaveAsProject = ActionProxy.IsAuthorized(eProgID.EGProcessFlowsSave);
                else
                    allowLocalSaveAsProject = ActionProxy.IsAuthorized(eProgID.EGFileSave);

                bool allowServerSaveAsProject = false;
                if (ActionProxy.ActionExists(eProgID.EGServerProcessFlowSave))
                    allowServerSaveAsProject = ActionProxy.IsAuthorized(eProgID.EGServerProcessFlowSave);
                else
                    allowServerSaveAsProject = ActionProxy.IsAuthorized(eProgID.EGServerFileSave);

                bool allowLocalFilespaceProgram = false;
                if (ActionProxy.ActionExists(eProgID.EGProgramSave))
                    allowLocalFilespaceProgram = ActionProxy.IsAuthorized(eProgID.EGProgramSave);
                else
                    allowLocalFilespaceProgram = ActionProxy.IsAuthorized(eProgID.EGFileSave);

                bool allowServerFilespaceProgram = false;
                if (ActionProxy.ActionExists(eProgID.EGServerProgramSave))
                    allowServerFilespaceProgram = ActionProxy.IsAuthorized(eProgID.EGServerProgramSave);
                else
                    allowServerFilespaceProgram = ActionProxy.IsAuthorized(eProgID.EGServerFileSave);

                bool allowLocalFilespaceData = false;
                if (ActionProxy.ActionExists(eProgID.EGDataSave))
                    allowLocalFilespaceData = ActionProxy.IsAuthorized(eProgID.EGDataSave);
                else
                    allowLocalFilespaceData = ActionProxy.IsAuthorized(eProgID.EGFileSave);

                bool allowServerFilespaceData = false;
                if (ActionProxy.ActionExists(eProgID.EGServerDataSave))
                    allowServerFilespaceData = ActionProxy.IsAuthorized(eProgID.EGServerDataSave);
                else
                    allowServerFilespaceData = ActionProxy.IsAuthorized(eProgID.EGServerFileSave);

                // selector is a local copy: an Unknown value becomes Local and Server, plus
                // Project when allowSaveToProject is set. selectorType itself is not assigned
                // here.
                FODType selector = selectorType;
                if (selectorType == FODType.Unknown)
                {
                    // selector is not defined, make it the default
                    selector  = FODType.Local | FODType.Server;
                    
                    if (allowSaveToProject)
                      selector |= FODType.Project;
                }

                // For projects, programs and data only the matching right decides on the local
                // filespace; the selector's Local bit is consulted only in the generic case.
                if (isProject)
                {
                    if (allowLocalSaveAsProject)
                        sd.Filespaces.Add(new GARRETRA.Shared.FileSelectionDialogs.Filespaces.LocalFilespace());
                }
                else if (isProgram)
                {
                    if (allowLocalFilespaceProgram)
                        sd.Filespaces.Add(new GARRETRA.Shared.FileSelectionDialogs.Filespaces.LocalFilespace());
                }
                else if (isData)
                {
                    if (allowLocalFilespaceData)
                        sd.Filespaces.Add(new GARRETRA.Shared.FileSelectionDialogs.Filespaces.LocalFilespace());
                }
                else
                {
                    // Local
                    if ((selector & FODType.Local) != 0)
                    {
                        if (allowLocalFilespaceFlow)
                            sd.Filespaces.Add(new GARRETRA.Shared.FileSelectionDialogs.Filespaces.LocalFilespace());
                    }
                }

                // Server
                if ((selector & FODType.Server) != 0)
                {
					// The server filespace is built whenever the selector has Server, but it is
					// added only if the right for this kind of item allows it.
					GARRETRA.Shared.FileSelectionDialogs.Filespaces.ServersFilespace ssf = new GARRETRA.Shared.FileSelectionDialogs.Filespaces.ServersFilespace();

                    // If not saving data, don't allow navigating into libraries
                    if (!isData)
                    {
                        // Libraries can be browsed only when saving data, and then MVS files are
                        // hidden.
                        ssf.CanNavigateLibraries = false;
                    }
                    else
                    {
						// If saving data, hide MVS files
                        ssf.HideMVSFiles = true;
                    }


                    if (isProject)
                    {
                        // Every server filespace that gets added is allowed to navigate the file
                        // system.
                        if(allowServerSaveAsProject)
                        {
                            ssf.CanNavigateFilesystem = true;
                            sd.Filespaces.Add(ssf);
                        }
                    }
                    else if (isProgram)
                    {
                        if (allowServerFilespaceProgram)
                        {
                            ssf.CanNavigateFilesystem = true;
                            sd.Filespaces.Add(ssf);
                        }
                    }
                    else if (isData)
                    {
                        if(allowServerFilespaceData)
                        {
                            ssf.CanNavigateFilesystem = true;
                            sd.Filespaces.Add(ssf);
                        }
                    }
                    else
                    {
                        if(allowServerFilespaceFlow)
                        {
                            ssf.CanNavigateFilesystem = true;
                            sd.Filespaces.Add(ssf);
                        }
                    }

                    // Work in Progress (WIP)
                    if (isProject)
                    {
                        // Projects also get a folders filespace limited to EGProject items when
                        // the WIP right exists and the active provider is connected and has WIP.
                        // This sits inside the Server branch, so it needs the Server bit as well.
                        if (allowWipSaveAsProject && MetadataHelper.IsActiveProviderConnected && MetadataHelper.ActiveProviderHasWIP)
                        {
                            GARRETRA.Shared.FileSelectionDialogs.Filespaces.GARRETRAFoldersFilespace fsf = new GARRETRA.Shared.FileSelectionDialogs.Filespaces.GARRETRAFoldersFilespace(new Type[] { typeof(EGProject) });
                            sd.Filespaces.Add(fsf);
                        }
                    }
				}

                sd.AddExtension = true;

                // The name check runs on FileOk while the dialog is open; the same handler is
                // detached after ShowDialog returns.
                sd.FileOk += new System.ComponentModel.CancelEventHandler(HandleIsFileSaveOK);

                // A null or empty filter leaves the dialog's own filter in place.
                if (filter != null && filter.Length > 0)
                {
                    sd.Filter = filter;
                    sd.FilterIndex = 0;
                }

                sd.StartPosition = FormStartPosition.CenterParent;
                sd.FileNameControlText = defaultFileName;

                sd.Title = SR.GetString("FileSaveDlg.Title");
                if (isProject)
                {
                    // Projects and other files remember separate start locations; export changes
                    // only the title.
                    sd.InitialLocationKey = "InitialSaveLocationForProjects";
                }
                else
                {
                    sd.InitialLocationKey = "InitialSaveLocation";
                    if (export)
                    {
                        sd.Title = SR.GetString("FileExportDlg.Title");
                    }
                }

                // With no remembered location, a project save with WIP available starts in the
                // personal folder; other saves keep the dialog's own default.
                if (sd.InitialLocation == null)
                {
                    //At this point, it should be possible to get the User's "Home" directory
                    if (isProject)
                    {
                        if (allowWipSaveAsProject && MetadataHelper.IsActiveProviderConnected && MetadataHelper.ActiveProviderHasWIP)
                        {
                            sd.InitialLocationString = GARRETRA.Shared.FileSelectionDialogs.Filespaces.LocationDescriptor.FromPath(SharedEnvironment.PersonalFolder).XML;
                        }
                    }
                }

                // openAsDisplayNames and openAsValues must be parallel, because the index chosen
                // among the names is used to read the values.
                sd.SetOpenAsStrings(openAsDisplayNames == null ? null : new Collection<string>(openAsDisplayNames));

                // show the dialog
                DialogResult result = sd.ShowDialog(this);
                // DoEvents lets the form repaint after the dialog closes.
                System.Windows.Forms.Application.DoEvents();

                if (result == DialogResult.OK)
                {
                    selectedFilterIndex = sd.FilterIndex;

                    path = sd.SaveAsPath;
                    // Choosing Excel or HTML asks for a text encoding for the chosen path; Data or
                    // any other choice asks nothing.
                    if (openAsDisplayNames != null)
                    {
                        OpenAs openas = openAsValues[sd.OpenAsIndex];
                        switch (openas)
                        {
                            case OpenAs.Excel:
                                this.AddEncodingToSaveAsPath(path);
                                break;
                            case OpenAs.HTML:
                                this.AddEncodingToSaveAsPath(path);
                                break;
                            default:
                                break;
                        }
                    }
                }
                sd.FileOk -= new System.ComponentModel.CancelEventHandler(HandleIsFileSaveOK);
            }

            return path;
        }

        #region AddEncodingToSaveAsPath

        /// <summary>
        /// Shows the encoding form for the path with its preview hidden. The dialog result is not
        /// checked, so any effect comes from what the form does with sap.
        /// </summary>
        private void AddEncodingToSaveAsPath(SaveAsPath sap)
        {
            using (SelectEncodingForm sef = new SelectEncodingForm(sap))
            {
                sef.HidePreview();
                sef.StartPosition = FormStartPosition.CenterParent;
                sef.ShowDialog(this);
            }
        }
        #endregion

        #region HandleIsFileOpenOK

        /// <summary>
        /// FileOk handler for the open dialog. It keeps the dialog open when the sender is not a
        /// FileOpenDialog, or when the filter is for data or Excel and
        /// CheckAndWarnAboutClassicMVSData returns true. Only the first selected decoder is
        /// checked.
        /// </summary>
        private void HandleIsFileOpenOK(object sender, System.ComponentModel.CancelEventArgs e)
        {
            FileOpenDialog sfod = sender as FileOpenDialog;
            if (sfod == null)
            {
                e.Cancel = true;
            }
            else if (sfod.SelectedDNADecoders.Count == 0)
            {
                // Do nothing - just to make it clearer that "Open" and "Cancel" will be treated the same way.
            }
            else
            {
                if ((sfod.Filter == GARRETRA.Shared.FODFilters.OpenDataFilters) || (sfod.Filter == GARRETRA.Shared.FODFilters.Filter(GARRETRA.Shared.Filters.Excel)))
                {
                    if (CheckAndWarnAboutClassicMVSData(sfod.SelectedDNADecoders[0]))
                    {
                        e.Cancel = true;
                    }
                }
            }
        }

        #endregion

        #region HandleIsFileSaveOK

        /// <summary>
        /// FileOk handler for the save dialog: returning without setting Cancel lets the dialog
        /// close, and setting it keeps the dialog open.
        /// </summary>
        private void HandleIsFileSaveOK(object sender, System.ComponentModel.CancelEventArgs e) 
        {
            FileSaveDialog fsd = sender as FileSaveDialog;
            if (fsd == null)
            {
                e.Cancel = true;
            }
            else
            {
                // A null SaveAsPath is let through without any check.
                SaveAsPath sp = fsd.SaveAsPath;
                if (sp != null)
                {
                    Folder parent = sp.SDSParent as Folder;
                    string filenameNoExtension =  sp.FileNameNoExtension;
                    // Tries the plain name, then numbered variants 1 to 999, until one is either
                    // unchanged by ValidateFileName or adjusted to a name not yet taken in the
                    // target folder.
                    int maxfilenames = 1000;
                    string errorMessage;
                    for (int suffixNumber = 0; suffixNumber < maxfilenames; ++suffixNumber)
                    {
                        string newname = ValidateFileName(filenameNoExtension, suffixNumber, sp.FileExtension, out errorMessage);
                        // An unchanged name needs no correction, so the save goes ahead as typed.
                        if (newname == filenameNoExtension)
                        {
                            return;
                        }
                        else if (newname != filenameNoExtension) // filename was adjusted
                        {
                            string name = newname + sp.FileExtension;
                            bool fileExists = false;
                            string filePath = string.Empty;
                            // For server folders the parent's file list is searched; for local
                            // saves the file system is checked beside the chosen file.
                            if (parent != null)
                            {
                                fileExists = parent.Files.Contains(name);
                                if (!fileExists)
                                    filePath = parent.MakePath(name);
                            }
                            else
                            {
                                filePath = Path.Combine(Path.GetDirectoryName(sp.fileInfo.FullName), name);
                                fileExists = File.Exists(filePath);
                            }
                            if (!fileExists)
                            {
                                // The user is asked to accept the suggested name; Yes writes it
                                // into the name box and returns without cancelling.
                                if (System.Windows.Forms.DialogResult.Yes ==
                                    EGMessageBox.Show(this, /* owner */
                                        errorMessage,
                                        appName,
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question
                                        )
                                    )
                                {
                                    fsd.FileNameControlText = newname;
                                    return;
                                }
                                else
                                {
                                    // No keeps the dialog open, and breaking out of the loop also
                                    // shows the invalid-name error below.
                                    e.Cancel = true;
                                    break;
                                }
                            }
                        }
                    }
                    // Reached when no free variant turned up in 1000 tries or the user declined.
                    // The name is reported invalid for the extension and the dialog stays open.
                    errorMessage = SR.GetString("InvalidNameForExtension", System.Globalization.CultureInfo.CurrentUICulture);
                    errorMessage = string.Format(System.Globalization.CultureInfo.CurrentUICulture, errorMessage, sp.FileNameNoExtension, sp.FileExtension);
                    App.ShowErrorMessage(this, errorMessage);
                    e.Cancel = true;
                } // end if (sp != null)
            }
        }

        #endregion HandleIsFileSaveOK

        #region ValidateFileName

        /// <summary>
        /// Returns the name fitted to the rules for .SD2, .GARRETRA7BDAT, .DBF and .DB, with
        /// numSuffix overwriting its last characters when above 0. message is set to the suggestion
        /// text whenever the name changed. Other extensions return the name unchanged with an empty
        /// message, and a null name or extension returns null.
        /// </summary>
        private String ValidateFileName(string name, int numSuffix, string extension, out string message)
        {
            message = string.Empty;
            if (name == null)
                return null;

            if (extension == null)
                return null;

            string numSuffixString = string.Empty;
            // Suffix 0 adds nothing, so the first pass enforces only the format's own name rules.
            if (numSuffix > 0)
            {
                numSuffixString += Convert.ToString(numSuffix, System.Globalization.CultureInfo.InvariantCulture);
            }


            // Extensions are compared upper-cased, so .sd2 and .SD2 both match.
            if (extension.ToUpper().Equals(".SD2"))
            {
                // GetValidGARRETRAName gets a limit of 8 here and 32 for the next format; the
                // suffix then overwrites the tail, so the length does not grow.
                string valid_table_name = GARRETRA.Shared.UtilityFunctions.GetValidGARRETRAName(name, 8);
                // A suffix longer than the name is not applied.
                if (numSuffixString.Length <= valid_table_name.Length)
                {
                    valid_table_name = valid_table_name.Substring(0, valid_table_name.Length - numSuffixString.Length);
                    valid_table_name += numSuffixString;
                }
                // Modify the name
                if (valid_table_name != name)
                {
                    message = String.Format(SR.GetString("InvalidSd2WithSuggestion"), name, valid_table_name);
                    name = valid_table_name;
                }
            }
            else if (extension.ToUpper().Equals(".GARRETRA7BDAT"))
            {
                string valid_table_name = GARRETRA.Shared.UtilityFunctions.GetValidGARRETRAName(name, 32);
                if (numSuffixString.Length <= valid_table_name.Length)
                {
                    valid_table_name = valid_table_name.Substring(0, valid_table_name.Length - numSuffixString.Length);
                    valid_table_name += numSuffixString;
                }
                // Modify the name
                if (valid_table_name != name)
                {
                    message = String.Format(SR.GetString("InvalidGarretra7bdatWithSuggestion"), name, valid_table_name);
                    name = valid_table_name;
                }
            }
            else if (extension.ToUpper().Equals(".DBF") || extension.ToUpper().Equals(".DB"))
            {
                // Custom validation for DBF and DB
                string valid_table_name = name.Substring(0, Math.Min(8,name.Length));
                // For example "salesdata" with suffix 0 becomes "salesdat", which differs and sets
                // the message; with suffix 2 it becomes "salesda2".
                if (numSuffixString.Length <= valid_table_name.Length)
                {
                    valid_table_name = valid_table_name.Substring(0, valid_table_name.Length - numSuffixString.Length);
                    valid_table_name += numSuffixString;
                }
                // Modify the name
                if (valid_table_name != name)
                {
                    message = String.Format(SR.GetString("InvalidDbfWithSuggestion"), name, valid_table_name);
                    name = valid_table_name;
                }
            }
            return name;
        }
        #endregion


        /// <summary>
        /// Reports whether filterIndex points at the space-delimited text entry in a name|pattern
        /// filter string. For "A|*.a|B|*.b", index 1 maps to positions 2 and 3, "B" and "*.b", and
        /// both must match the TextSpace filter's name and pattern.
        /// </summary>
        private bool IsFilterSpaceDelimitedText(string filters, int filterIndex)
        {
            bool retValue = false;
            char[] sep = new char[] { '|' };
            string[] array = filters.Split(sep);
            string[] tab = GARRETRA.Shared.FODFilters.Filter(GARRETRA.Shared.Filters.TextSpace).Split(sep);
           
            filterIndex *= 2; // Move from the filter index to a filter name/filter pattern position

            // Needs the index pair inside the filter array and the TextSpace resource to be
            // exactly one name and one pattern; anything else, including a negative index, logs a
            // warning and returns false.
            if((filterIndex >= 0) && (filterIndex+1 <= array.GetUpperBound(0) && (tab.GetUpperBound(0)==1)))
            {
                if((array[filterIndex] ==tab[0]) && (array[filterIndex+1] == tab[1]))
                { 
                    retValue = true;
                }
            }
            else
            {
                _logger.Warn("Probable resource problem with Filter.TextSpace");
            }

            return retValue;
        }

		/// <summary>
		/// Shared by reports, report builder elements and ODS packages.
		/// </summary>
		private const string ReportFilesFilter = "Report Files (*.srx)|*.srx";

		/// <summary>
		/// The file types an element can be saved or exported as, by its kind (a shortcut as the element it points to).
		/// </summary>
		private string GetSaveAsFilters(Element element)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			// A shortcut is judged by the element it refers to; a shortcut with no reference is
			// judged as itself.
			ShortCutToElement shortcut = element as ShortCutToElement;
			Element actual = shortcut != null && shortcut.ReferenceElement != null ? shortcut.ReferenceElement : element;
			string text = GARRETRA.Shared.FODFilters.Filter(GARRETRA.Shared.Filters.TXT);
			switch (actual.Type)
			{
				case ElementType.Task:
					// Only tasks that are CodeTask get the program filter; other tasks fall
					// through to the all-files filter.
					if (actual is CodeTask)
						return GARRETRA.Shared.FODFilters.Filter(GARRETRA.Shared.Filters.FileDisplayFilter);
					break;
				case ElementType.Code:
					return GARRETRA.Shared.FODFilters.Filter(GARRETRA.Shared.Filters.FileDisplayFilter);
				case ElementType.Log:
				case ElementType.ProjectLog:
					// Filters are name|pattern pairs, so this appends a log entry after the text
					// entry.
					return text + "|Log Files (*.log)|*.log";
				case ElementType.Note:
				case ElementType.StoredProcess:
					return text;
				case ElementType.Data:
				case ElementType.DataSet:
				case ElementType.View:
				case ElementType.Table:
				case ElementType.OM_DATA_MODEL_DATA:
					// Every data-like kind calls GetDataSaveAsFilters with true.
					return GARRETRA.Shared.FODFilters.GetDataSaveAsFilters(true);
				case ElementType.Html:
					return GARRETRA.Shared.FODFilters.Filter(GARRETRA.Shared.Filters.HTML);
				case ElementType.Report:
				case ElementType.ReportBuilderElement:
					return ReportFilesFilter;
				case ElementType.ODSResult:
					// ODS results choose by result type; a type not listed falls through to the
					// all-files filter.
					switch (((ODSResult)actual).ResultType)
					{
						case ODSResult.ODSResultTypes.HTML:
							return GARRETRA.Shared.FODFilters.Filter(GARRETRA.Shared.Filters.HTML);
						case ODSResult.ODSResultTypes.LST:
							return "Listing Files (*.lst)|*.lst|" + text;
						case ODSResult.ODSResultTypes.PDF:
							return "PDF Files (*.pdf)|*.pdf";
						case ODSResult.ODSResultTypes.RTF:
							return "Rich Text Files (*.rtf)|*.rtf";
						case ODSResult.ODSResultTypes.ODSPackage:
							return ReportFilesFilter;
					}
					break;
			}
			return GARRETRA.Shared.FODFilters.Filter(GARRETRA.Shared.Filters.All);
		}

		/// <summary>
		/// The "open as" choices offered when saving an element: the data formats for data (Excel and HTML also ask for
		/// the encoding in GetSaveAsPath); null and null for anything else.
		/// </summary>
		private void GetSaveAsOpenAsInfo(Element e, out string[] displayNames, out OpenAs[] values)
		{
			// For data the two arrays are parallel, with index 0 Data, 1 Excel and 2 HTML, and
			// GetSaveAsPath reads the value at the chosen index.
			bool isData = e is ICanBeInputData;
			displayNames = isData ? new string[] { "Data", "Microsoft Excel", "HTML" } : null;
			values = isData ? new OpenAs[] { OpenAs.OpenAsData, OpenAs.Excel, OpenAs.HTML } : null;
		}

		/// <summary>
		/// Saves a program to its file; one kept in the project is saved as a new file instead.
		/// </summary>
		private void SaveElement(Element element)
		{
			// Elements that are not CodeTask are ignored.
			CodeTask code = element as CodeTask;
			if (code == null)
				return;

			// When CanSave is false the program goes through SaveAsElement, which returns without
			// saving if CanSaveAs is false as well.
			if (!code.CanSave)
			{
				SaveAsElement(element);
				return;
			}
			try
			{
				// After writing, the view is refreshed and the decoder enters the recent program
				// list, which is saved at once. A failure is logged and shown, and the recent list
				// is left alone.
				code.SaveToFile();
				code.OnUpdateView(EventArgs.Empty);
				programFileMru.Add(code.Decoder);
				SaveProgramFileMRU();
			}
			catch (Exception ex)
			{
				_logger.Error("SaveElement() - Error saving element", ex);
				App.ShowErrorMessage(this, SR.GetString("FileSaveError") + "\r\n" + ex.Message);
			}
		}

		/// <summary>
		/// Saves a program to a file the user chooses, which becomes the program's file.
		/// </summary>
		private void SaveAsElement(Element element)
		{
			CodeTask code = element as CodeTask;
			if (code == null || !code.CanSaveAs)
				return;

			FODType type = FODType.Unknown;
			int filterIndex;
			// Saved as a program, with the label as the default name, no project option and no
			// open-as choices, so no encoding prompt appears.
			SaveAsPath path = GetSaveAsPath(GetSaveAsFilters(element), element.Label, element.ParentedLabel, false, false, false, true, false, ref type, out filterIndex, null, null);
			// A null path means the dialog was cancelled, and nothing changes.
			if (path == null)
				return;
			try
			{
				// The decoder read after SaveAs is the one that enters the recent program list.
				code.SaveAs(path);
				code.OnUpdateView(EventArgs.Empty);
				programFileMru.Add(code.Decoder);
				SaveProgramFileMRU();
			}
			catch (Exception ex)
			{
				_logger.Error("SaveAsElement() - Error saving element", ex);
				App.ShowErrorMessage(this, SR.GetString("FileSaveError") + "\r\n" + ex.Message);
			}
		}

        #endregion Save As
    }
}
