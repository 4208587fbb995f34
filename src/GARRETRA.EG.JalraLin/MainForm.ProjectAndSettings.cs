namespace GARRETRA.EG.JalraLin
{
	using System;
	using System.Drawing;
	using GARRETRA.SharedUI;
	using GARRETRA.Shared;
	using GARRETRA.Shared.AddIns;
	using GARRETRA.Shared.AddIns.Consumers;
	using GARRETRA.Shared.Parameters;
	using System.Text;
	using GARRETRA.Shared.FileSelectionDialogs;
	using GARRETRA.Shared.FileSelectionDialogs.Utilities;
	using GARRETRA.SharedPrompting;
	using System.Diagnostics;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Runtime.Serialization.Formatters.Soap;
	
	using GARRETRA.EG.Options;
	using GARRETRA.EG.DataAccess;
	using GARRETRA.EG.DataAccess.Credentials;
	using GARRETRA.EG.DataAccess.OpenDialogs;
	using GARRETRA.EG.JobManagement;
	using GARRETRA.EG.ProjectElements;
	using GARRETRA.EG.ProjectElements.Forms;
	using GARRETRA.EG.ProjectElements.Services;
	using GARRETRA.EG.Controls;
	using GARRETRA.EG.Controls.EGProjectTreeView;
	using GARRETRA.EG.JalraLin.Forms;
	using GARRETRA.EG.StoredProcessAuthoring;
	using GARRETRA.EG.SDS;
	using GARRETRA.EG.SDS.Dialogs;
	using GARRETRA.EG.SDS.Dialogs.ProfileManager;
	using GARRETRA.EG.SDS.Model;
	using GARRETRA.EG.SDS.Model.Proxies;
	using GARRETRA.EG.Utilities;
	using System.Windows.Forms;

    /// <summary>
    /// This is the the main UI form for the Wizard.
    ///</summary>
    sealed public partial class MainForm : Form
    {
        #region operations

        #region methods
        #region project file methods

		/// <summary>
		/// Save the project with a different name. Let user pick the POROJ file name
		/// </summary>
		/// <param name="UseLocalPathOnly">The save option</param>
		/// <returns></returns>
		private bool SaveAsProject(bool UseLocalPathOnly)
		{
			bool returnVal = true;
			
			if (project == null)
			{
				return false;
			}

			// Passed by ref, so the dialog can report which kind of location the user actually
			// picked. UseLocalPathOnly limits the choice to local files.
			FODType saveType = FODType.Local | FODType.Server | FODType.Project;
			if (UseLocalPathOnly)
			{
				saveType = FODType.Local;
			}

			string originalFileName;
			if (project.Decoder != null)
			{
				originalFileName = project.Decoder.Name;
			}
			else
			{
				originalFileName = project.DefaultFileName;
			}

			string originalMetadataInfo;
			if (project.Decoder != null)
			{
				originalMetadataInfo = project.Decoder.GetProperty(DNADecoder.eProperties.MetadataInfo);
			}
			else
			{
				originalMetadataInfo = null;
			}
			// Captured before SaveAs replaces project.Decoder, so the recovery manager can move
			// its recovery data from the old decoder to the new one after a successful save.
			DNADecoder oldProjectDecoder = project.Decoder; //used for recovery when the project name changes

			int selectedIconIndex;
			SaveAsPath path = GetSaveAsPath(FODFilters.Filter(Filters.ProjectFile),
				project.Label,
				project.Label,
				false, false, true, false, false, ref saveType, out selectedIconIndex, null, null);

			// A null path means the user cancelled the dialog. The method then returns false
			// without touching the project, the MRU or the title.
			if(path == null) returnVal = false;							
				
			if (returnVal)
			{
				Cursor lastCursor = Cursor.Current;
				try
				{
					Cursor.Current = Cursors.WaitCursor;
					m_StatusBar.MessageText = String.Format(SR.GetString("ProjectSaveStatusBarMessageFmt"), project.Label);

					DNADecoder decoder = DecoderFactory.Create(path);
					
					returnVal = project.SaveAs(path, decoder);
				}
				catch(Exception ex)
				{
					returnVal = false;

					// Errors of type SDSException go to ErrorMessageBox. Any other error is shown
					// as the FileSaveError text followed by the exception message. Either way the
					// error is logged and false is returned.
					if (ex is SDSException)
					{
						ErrorMessageBox errMsg = new ErrorMessageBox(SR.GetString("AppName"), this, ex);
					}
					else
					{
						string msg = SR.GetString("FileSaveError") + " " + ex.Message;
						App.ShowErrorMessage(msg);
					}
					
					_logger.Error("SaveAsProject() - Error saving project", ex);
				}
				finally
				{
					// Runs on success and on failure, so the wait cursor and the status text never
					// outlive the save attempt.
					Cursor.Current = lastCursor;
					m_StatusBar.MessageText = string.Empty;
				}
			}
			
			if (returnVal)
			{
				// project.Decoder is read after the save, so the MRU entry and the title bar show
				// the new location, not the original one.
				projectMru.Add(project.Decoder);
				this.Text = this.appName + " - " + project.Decoder.Name;
				
				// Pairs the decoder from before the save with the one SaveAs installed. Both must
				// be known at this point, which is why the old one was kept.
				m_ProjectRecoveryManager.ProjectRenamed(oldProjectDecoder, project.Decoder);
			}
			return returnVal;
		}

		/// <summary>
		/// Close the project
		/// </summary>
		/// <returns></returns>
		private bool CloseProject()
		{
			if (project == null)
				return true;

			bool goOn = true;
			if (JobManager.ActiveJobCount > 0)
			{
				using (StopJobForm jobForm = new StopJobForm())
				{
					jobForm.StartPosition = FormStartPosition.CenterParent;
					jobForm.ShowDialog(this);
					// Checked again after the dialog because the user may close StopJobForm
					// without stopping every job. Answering No keeps goOn false, so nothing below
					// closes the project.
					if (JobManager.ActiveJobCount > 0)
					{
						string msg = SR.GetString("JobsAreRunningCloseProjectAnyway", 
							System.Globalization.CultureInfo.CurrentUICulture);

						DialogResult buttonChosen = EGMessageBox.Show(
							this,
							msg,
							this.appName,
							MessageBoxButtons.YesNo);
						if (DialogResult.No == buttonChosen)
						{
							goOn = false;
						}
					}
				}
			}

			// Changes in the process flow view count as project changes even when the project
			// itself is not dirty.
			bool bOverwriteChanges = project.IsDirty || pcsFlowView.IsDirty;
			bool bShowPromptForAllProjectChanges = true;
			bool bUserCanceled = false;

			if (goOn)
			{
				// This can change bOverwriteChanges and decides whether the general save prompt is
				// still shown. Cancelling here abandons the close.
				ShowTempDataDialogIfNeeded(ref bOverwriteChanges, out bShowPromptForAllProjectChanges, out bUserCanceled);
				goOn = !bUserCanceled;
			}

            bool closingProject = false;
			if (goOn && bOverwriteChanges)
			{
				if (bShowPromptForAllProjectChanges)
				{
					bool ncaSave = false;

					// Let these two action control this
					if (ActionProxy.ActionExists(eProgID.ACTIVITYGROUPUPDATE))
					{
						ncaSave = ActionProxy.IsAuthorized(eProgID.ACTIVITYGROUPUPDATE);
					}
					else
					{
						ncaSave = ActionProxy.IsAuthorized(eProgID.PACKAGEUPDATE);
					}

					bool ncaSaveAs = false;
					if (ActionProxy.ActionExists(eProgID.ACTIVITYGROUPCREATE))
					{
						ncaSaveAs = ActionProxy.IsAuthorized(eProgID.ACTIVITYGROUPCREATE);
					}
					else
					{
						ncaSaveAs = ActionProxy.IsAuthorized(eProgID.PACKAGECREATE);
					}

					// We need to show the dialog if the user is allowed
					bool showDialog = ActionProxy.IsAuthorized(eProgID.PROJECTSAVE) ||
						ncaSave ||
						ncaSaveAs;

					if (showDialog)
					{
						string msg = string.Format(SR.GetString("SaveProjectChanges"),	project.Label);

						DialogResult buttonChosen = EGMessageBox.Show(
							this,
							msg,
							this.appName,
							MessageBoxButtons.YesNoCancel,
							MessageBoxIcon.Question);

						// Handle results
						if(buttonChosen == DialogResult.Cancel)
						{
							goOn = false;
						}
						else if (buttonChosen == DialogResult.No)
						{
							closingProject = true;
						}
						else if (buttonChosen == DialogResult.Yes)
						{
							// A failed or cancelled save leaves goOn false, so the project stays
							// open with its changes intact.
							goOn = this.SaveProject();
							closingProject = goOn;
						}
					}
					else
					{
						// Need to show the changes will be lost dialog if they 
						// do not have access to save
						string msg = string.Format(SR.GetString("SaveProjectChangesWillBeLost"), 
							project.Label);

						// The user can suppress this warning permanently under the key
						// "SaveProjectChangesWillBeLost". Once suppressed, the result is taken as
						// OK and the project closes.
						DialogResult buttonChosen = EGMessageBox.DoNotShowAgain(
							"SaveProjectChangesWillBeLost",
							this,
							msg,
							this.appName,
							MessageBoxButtons.OKCancel,
							MessageBoxIcon.Exclamation);
						if (DialogResult.Cancel == buttonChosen)
						{
							goOn = false;
						}
						else
						{
							// User picked okay, so fake the 'yes' answer for the
							// temp view original prompt.
							closingProject = true;
						}
					}
				}
				else
				{
					// Save the temp data appropriately, then save the project files.
					goOn = this.SaveProject();
					closingProject = goOn;
				}
			}
			else if (goOn && !bOverwriteChanges)
			{
				// There are no project changes to save, so 
				// Just close the project.
				closingProject = true;
			}

			if (closingProject)
			{
                this.SuspendLayout();
				//Close all the opened element views forcibly. 
                // If the project has unsaved temporary data, 
                // user has already been asked to save or not to save at this point.
                //
                // ContentViewPanelList may be changed during closing all views, i.e., 
                // when closing ResultView with its CanClose==false, it will expend as 
                // TableView, ChartView, and ReportView. 
                //
                foreach (ContentPanel cp in AllContentPanels)
                {
                    goOn = CloseAllElementViews(cp, true);
                    if (!goOn)
                        break;
                }

                if (goOn)
                {
                    // The cache shouldn't have any DPVs in it
                    goOn = ClearCachedElementViews();
                    if (!goOn)
                    {
                        // If cached views cannot be cleared, the project stays open and the
                        // process flow is shown again.
                        ShowProcessFlow();
                    }
                }

                // Always paired with the SuspendLayout above, even when closing views failed.
                this.ResumeLayout();

			}
			// Cleanup only happens when every view closed. When no save was needed, goOn is also
			// true.
			if (goOn)
			{
				this.CleanUpAfterProject();
				
				// Restore position and size of tiled windows and re-tile them based on opening a new project
				ResetWindowTiling();
			}

			// Returns true when the project was closed or there was none. Returns false when the
			// user cancelled, a save failed or a view refused to close.
			return goOn;
		}

		/// <summary>
		/// Do whatever cleanup that is necessary after closing a project.
		/// </summary>
		private void CleanUpAfterProject()
		{
			// Cleared even when there is no project to clean up.
			this.ActiveData = null;

			if (project == null)
				return;

			// Recovery is switched off before the views and the project are torn down.
			this.DisableProjectRecovery();
			
            //remove the element references from the tree views for the project
			prjTreeView.RemoveProject();
			pcsFlowView.RemoveProject();
			promptsListView.RemoveProject();

			//Unsubscribe to this project's events.
			this.UnsubscribeToProjectCollectionEvents(project);

			//Really need a correct way of saying we have no more projects now. This is
			//a somewhat poor indication.
			this.Text = appName;

            //prevents element views from reloading elements while the project is disposing
            foreach (ContentPanel cp in AllContentPanels)
                cp.SuspendElementLoading = true;
	
			//Now we're really done with this project so dispose of it. This will be
			//required for the SDS code too.
			this.project.Dispose();

			this.m_CachedViewPanels.Clear();

			//No more project!
			this.project = null;
			_datasetCopyProxy.Project = null;

            //after the project has finished closing, enable element loading again
            var allCopy = AllContentPanels.ToArray();
            foreach (ContentPanel cp in allCopy)
                cp.SuspendElementLoading = false;

            this.ResetContentDropDown(false);
		}

        #endregion project file methods

        #region event handlers

        #region project open event handlers

        // Determine if need to prompt user for prompt parameter values
        private void project_PromptForParameters(object sender, ProjectCollectionEventArgs e)
        {
            // Accumulated 'parameter list data' from interior items and global parameters.
            // Note: We have lost knowledge of what things have what parameters
            StringCollection parmNames = new StringCollection();
            // Accumulated 'prompts' -- need to track for single prompting window
            List<ISupportPromptValues> promptElems = new List<ISupportPromptValues>();

            // Loop through the contained items to get a combined parameters
            // acccounting for things that don't support the IParametizable interface
            ICollection keyColl = e.ElementList.Keys;
            // An element may implement IParameterizable, ISupportPromptValues, both or neither.
            // Each interface is checked separately.
            foreach (string key in keyColl)
            {
                // If the interface is not supported, cast to this returns null.
                IParameterizable parmItem = e.ElementList[key] as IParameterizable;
                ISupportPromptValues pvItem = e.ElementList[key] as ISupportPromptValues;

                // -- Param list --
                if (parmItem != null && parmItem.HasParameters)
                {
                    foreach (string parmName in parmItem.ParameterNames)
                    {
                        // Several elements can use the same parameter name. Each name is collected
                        // only once, so it is resolved once.
                        if (!parmNames.Contains(parmName))
                            parmNames.Add(parmName);
                    }
                }

                // -- Prompts --
                if (pvItem != null && pvItem.HasPrompts)
                {
                    promptElems.Add(pvItem);
                }
            }

            // When no element has parameters or prompts, nothing is shown and opening proceeds.
            if (parmNames.Count > 0 || promptElems.Count > 0)
            {
                try
                {
                    // Declining to resolve the values, or any error while resolving, sets
                    // e.Cancel. That cancels the operation that raised the event.
                    if (!ParameterHelper.ResolveParameters(
                        parmNames,
                        project.Parameters,       // The values for the parameters.
                        promptElems,
                        this,          // May be modeless
                        true))         // project context
                        e.Cancel = true;
                }
                catch (Exception ex)
                {
                    App.ShowErrorMessage(this, ex.Message);
                    e.Cancel = true;
                }
            }
        }
        #endregion project open event handlers

		private void HandleMessageDialog(object sender, MessageBoxTextEventArgs e)
		{
			// This is called from worker threads too, use Invoke in UI
			if(this.InvokeRequired)
			{
				// Use same MessageBoxTextEventHandler to call via Invoke
				this.Invoke(new MessageBoxTextEventHandler(this.HandleMessageDialog),
					new object[] { sender, e });
				return;
			}
			MessageBox.Show(e.Text, this.appName,
				MessageBoxButtons.OK, e.Icon);
		}

		#region project collection event handling

		internal void SubscribeToProjectCollectionEvents(ProjectCollection pc)
		{	// Use this to add these events when the project is opened
			if (pc == null)
			{
				throw (new ArgumentNullException("pc"));	
			}
			// Now add the events that the mainform backstops.
			pc.ElementDeleted += new ProjectCollection.ElementRemovedHandler(this.OnElementRemoved);
			pc.ElementsHaveBeenDeleted += new ProjectCollection.ElementRemovedHandler(this.OnElementsHaveBeenDeleted);
			pc.ElementRenamed += new ProjectCollection.ElementRenamedHandler(this.OnElementRenamed);
			pc.ElementAdded += new ProjectCollection.ElementAddedHandler(this.OnElementAdded);
			pc.ProjectBeingSaved += new ProjectCollection.ProjectBeingSavedHandler(this.OnProjectBeingSaved);	
			pc.ProjectOpened += new ProjectCollection.ProjectOpenedHandler(this.OnProjectOpening);
			pc.ObjectDropped += new ProjectCollection.ObjectDroppedHandler(this.OnObjectDropped);
			pc.ElementToBeDeleted += new ProjectCollection.ElementToBeDeletedHandler(this.OnElementToBeDeleted);

			pc.OpenElementView += new ProjectCollection.ProjectCollectionEventHandler(HandleOpenElementView);
			pc.UpdateElementView += new ProjectCollection.ProjectCollectionEventHandler(HandleUpdateElementView);
			pc.PromptForParameters += new ProjectCollection.ProjectCollectionEventHandler(this.project_PromptForParameters);
			pc.MessageDialog += new GARRETRA.EG.ProjectElements.MessageBoxTextEventHandler(this.HandleMessageDialog);
            pc.ShowPropertySheet += new ProjectCollection.ShowPropertySheetEventHandler(this.ShowPropertySheet);
		}

		internal void UnsubscribeToProjectCollectionEvents(ProjectCollection pc)
		{ // One to undo the above
			if (pc == null)
			{
				throw (new ArgumentNullException("pc"));	
			}
			// Now remove the events (like for deleting or closing the project)
			pc.ElementDeleted -= new ProjectCollection.ElementRemovedHandler(this.OnElementRemoved);
			pc.ElementsHaveBeenDeleted -= new ProjectCollection.ElementRemovedHandler(this.OnElementsHaveBeenDeleted);
			pc.ElementRenamed -= new ProjectCollection.ElementRenamedHandler(this.OnElementRenamed);
			pc.ElementAdded -= new ProjectCollection.ElementAddedHandler(this.OnElementAdded);
			pc.ProjectBeingSaved -= new ProjectCollection.ProjectBeingSavedHandler(this.OnProjectBeingSaved);	
			pc.ProjectOpened -= new ProjectCollection.ProjectOpenedHandler(this.OnProjectOpening);
			pc.ObjectDropped -= new ProjectCollection.ObjectDroppedHandler(this.OnObjectDropped);
			pc.ElementToBeDeleted -= new ProjectCollection.ElementToBeDeletedHandler(this.OnElementToBeDeleted);

			pc.OpenElementView -= new ProjectCollection.ProjectCollectionEventHandler(HandleOpenElementView);
			pc.UpdateElementView -= new ProjectCollection.ProjectCollectionEventHandler(HandleUpdateElementView);
			pc.PromptForParameters -= new ProjectCollection.ProjectCollectionEventHandler(this.project_PromptForParameters);
			pc.MessageDialog -= new GARRETRA.EG.ProjectElements.MessageBoxTextEventHandler(this.HandleMessageDialog);
            pc.ShowPropertySheet -= new ProjectCollection.ShowPropertySheetEventHandler(this.ShowPropertySheet);
		}

		private void ShowPropertySheet(object sender, ProjectCollectionEventArgs ea)
		{
			ShowProperties(ea.element, this);
		}
		#endregion project collection event handling

		#region properties

		private void OnFileProperties(object sender, EventArgs e)
		{
			// A ToolStripItem carrying an Element in its Tag takes precedence. Otherwise the
			// active element is shown.
			ShowProperties((sender as ToolStripItem)?.Tag as Element ?? ActiveElement, this);
		}

		private void OnFileProjectProperties(object sender, EventArgs e)
		{
			ShowProperties(project, this);
		}

		private void OnProcessFlowProperties(object sender, EventArgs e)
		{
			ShowProperties(pcsFlowView.ActiveFlow, this);
		}

		/// <summary>
		/// Shows what the element offers about itself (name, kind, place; the items of a project or process flow,
		/// the server of a task) in a read-only properties box. Nothing happens for null.
		/// </summary>
		private void ShowProperties(Element el, IWin32Window owner)
		{
			if (el == null)
				return;

			ProjectCollection pc = el as ProjectCollection;
			List<string> lines = new List<string>();
			lines.Add("Name: " + el.Label);
			lines.Add("Type: " + (pc != null ? "Project" : el.Type.ToString()));
			ContainerElement container = el.GetContainer();
			// A container is not listed as its own process flow.
			if (container != null && container != el)
				lines.Add("Process flow: " + container.Label);

			// Only a project, a CodeTask or a Data element is asked for a decoder. Any other
			// element gets its location from IFileElement.
			DNADecoder decoder = pc != null ? pc.Decoder : el is CodeTask ? ((CodeTask)el).Decoder : el is Data ? ((Data)el).Decoder : null;
			IFileElement file = el as IFileElement;
			// For example, an embedded file with no decoder has no location. It is reported as
			// kept in the project, while a project without a location is reported as not saved
			// yet.
			string location = decoder != null ? decoder.DisplayName : file != null && !file.Embedded ? file.LocalFilePath : null;
			lines.Add("Location: " + (!string.IsNullOrEmpty(location) ? location : pc != null ? "(not saved yet)" : "(kept in the project)"));

			// A project counts all its elements. Another container counts only the elements inside
			// it, and only while a project is open.
			if (pc != null)
				lines.Add("Items: " + pc.GetElementList().Count);
			else if (el is ContainerElement && project != null)
				lines.Add("Items: " + project.GetAllElementsInContainer(el.ID).Count);
			SubmitableElement task = el as SubmitableElement;
			if (task != null)
				lines.Add("Server: " + task.Server);

			using (LargeMessageForm form = new LargeMessageForm())
			{
				form.Icon = this.Icon;
				form.Text = el.Label + " Properties";
				form.Message = string.Join(Environment.NewLine, lines.ToArray());
				form.ShowDialog(owner);
			}
		}

		#endregion properties

		#endregion event handlers

		#region various application startup and shutdown tasks
		/// <summary>
		/// Loads the option values
		/// </summary>
		private void LoadOptions(EGOptions theOptions)
		{
			_logger.Debug("MainForm.LoadOptions() - Entering.");

			this.options = theOptions;
            // The options are shared through a static member, so every ProjectCollection sees the
            // same instance.
            ProjectCollection.AppOptions = options;
			m_ProjectRecoveryManager = new GARRETRA.EG.Utilities.EGProjectRecoveryManager(options.ProjectRecoveryPath);
			this.options.OptionEvent += new EGOptions.OptionEventHandler(OptionEventHandler);

			_logger.Debug("MainForm.LoadOptions() - Leaving.");
		}/// <summary>
		/// Save the option values
		/// </summary>
		private void SaveOptions()
		{
			if(this.options == null) return;

			// Store the custom flag.
			this.options.CredentialPersistMode = CredentialManager.DefaultPersistMode;

			try
			{
				this.options.Save();
			}
			catch(System.Exception ex)
			{
				EGMessageBox.Show("Failed to save options: " + ex.Message);
			}
		}

		private void OptionEventHandler(object sender, OptionEventArgs e)
		{
			// Notify about the change of the login setting.
			switch(e.EventType)
			{
            case OptionEventType.CredentialPersistModeChanged:
                    CredentialManager.DefaultPersistMode = this.options.CredentialPersistMode;
					break;
			    case OptionEventType.TransferModeChanged:
				    SetBrokerTransferModeFromOptions();
				    break;
                case OptionEventType.MaxMruItemsChanged:
                    // Both MRU lists share one size limit.
                    projectMru.MaxItems = this.options.MaxMRUItems;
                    programFileMru.MaxItems = this.options.MaxMRUItems;
                    break;
                case OptionEventType.ProjectRecoveryEnabledChanged:
                    if (this.options.ProjectRecoveryEnabled)
                        EnableProjectRecovery();
                    else
                        DisableProjectRecovery();
			        break;
                case OptionEventType.ProjectRecoveryIntervalChanged:
                    if (projectRecoveryTimer != null)
                        projectRecoveryTimer.Interval = this.options.ProjectRecoveryInterval * 1000 * 60;
                    break;
                case OptionEventType.ProjectRecoveryPathChanged:
                    m_ProjectRecoveryManager.RecoveryPath = this.options.ProjectRecoveryPath;
                    break;
                case OptionEventType.ShowColAsLabelsChanged:
			        this.promptsListView.ShowColumnLabels = this.options.ShowColAsLabels;
			        break;
    		}
		}

		private void SetBrokerTransferModeFromOptions()
		{
			if( this.options.TransferMode == FileTransferModes.LowLevelProtocol)
			{
				Broker.TransferMode = GARRETRA.EG.SDS.Model.File.eAccessMode.LOW_LEVEL;
			}
			else // The default mode is "high level".
			{
				Broker.TransferMode = GARRETRA.EG.SDS.Model.File.eAccessMode.HIGH_LEVEL;
			}
		}				

		/// <summary>
		/// Load the Locate Program MRU from the store
		/// </summary>
		private void LoadProgramFileMRU()
		{
			//Load the program MRU 
            string fileName = GARRETRA.Shared.SharedEnvironment.ApplicationDataFolder 
				+ @"\mruprograms.config" ;

			System.IO.FileInfo fi = new System.IO.FileInfo(fileName) ;			
			try
			{
				if (fi.Exists) 
				{
					this.programFileMru = new GARRETRA.Shared.MRU();
					this.programFileMru.MaxItems = options.MaxMRUItems;
					this.programFileMru.DeSerialize(fi) ; 
				}					
			}
			catch (Exception ex)
			{
				_logger.WarnFormat("Could not open {0}: {1}",
					fileName, ex.Message);
			}
			finally
			{
				// Guarantees a usable MRU when the file is missing or unreadable. If a load
				// attempt already created the list, that instance is kept.
				if (this.programFileMru == null)
				{
					this.programFileMru = new GARRETRA.Shared.MRU();
					this.programFileMru.MaxItems = options.MaxMRUItems;
				}
			}
		}

		/// <summary>
		/// Load the project MRU from the store
		/// </summary>
		private void LoadProjectMRU()
		{
			//Load the project MRU 
            string fileName = GARRETRA.Shared.SharedEnvironment.ApplicationDataFolder 
				+ @"\mru.config" ;

			System.IO.FileInfo fi = new System.IO.FileInfo(fileName) ;			
			try
			{
				if (fi.Exists) 
				{
					this.projectMru = new GARRETRA.Shared.MRU();
					this.projectMru.MaxItems = options.MaxMRUItems;
					this.projectMru.DeSerialize(fi) ; 
				}					
			}
			catch (Exception ex)
			{
				_logger.WarnFormat("Could not open {0}: {1}",
					fileName, ex.Message);
			}
			finally
			{
				// Guarantees a usable MRU when the file is missing or unreadable. If a load
				// attempt already created the list, that instance is kept.
				if (this.projectMru == null)
				{
					this.projectMru = new GARRETRA.Shared.MRU();
					this.projectMru.MaxItems = options.MaxMRUItems;
				}
			}
		}
		
		/// <summary>
		/// Save the program file MRU..
		/// </summary>		
		private void SaveProgramFileMRU()
		{
			if(this.programFileMru == null) return;

			string fileName = GARRETRA.Shared.SharedEnvironment.ApplicationDataFolder + @"\mruprograms.config";
			try
			{
				System.IO.FileInfo fi = new System.IO.FileInfo(fileName) ;
				
				// Make sure the folder exists first
				if(!System.IO.Directory.Exists(GARRETRA.Shared.SharedEnvironment.ApplicationDataFolder))
					System.IO.Directory.CreateDirectory(GARRETRA.Shared.SharedEnvironment.ApplicationDataFolder);

				// Write failures are only logged, so shutdown continues.
				programFileMru.Serialize(fi);
			}
			catch (Exception ex)
			{
				_logger.WarnFormat("Could not save {0}: {1}", 
					fileName, ex.Message);
			}
		}

		/// <summary>
		/// Save the project MRU..
		/// </summary>		
		private void SaveProjectMRU()
		{
			if(this.projectMru == null) return;

			string fileName = GARRETRA.Shared.SharedEnvironment.ApplicationDataFolder + @"\mru.config";
			try
			{
				System.IO.FileInfo fi = new System.IO.FileInfo(fileName) ;
				
				// Make sure the folder exists first
				if(!System.IO.Directory.Exists(GARRETRA.Shared.SharedEnvironment.ApplicationDataFolder))
					System.IO.Directory.CreateDirectory(GARRETRA.Shared.SharedEnvironment.ApplicationDataFolder);

				// Write failures are only logged, so shutdown continues.
				projectMru.Serialize(fi);
			}
			catch (Exception ex)
			{
				_logger.WarnFormat("Could not save {0}: {1}", 
					fileName, ex.Message);
			}
		}


		/// <summary>
		/// Event handler for the Clear MRU's menu option.
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="args">EventArg</param>
		private void OnClearMRUs(object sender, System.EventArgs args)
		{
			// The lists are created when missing, so Clear always has an instance and later saves
			// write empty lists.
			if (this.projectMru == null) 
			{
				this.projectMru = new GARRETRA.Shared.MRU();
				this.projectMru.MaxItems = options.MaxMRUItems;
			}
			this.projectMru.Clear();

			if (this.programFileMru == null) 
			{
				this.programFileMru = new GARRETRA.Shared.MRU();
				this.programFileMru.MaxItems = options.MaxMRUItems;
			}
			this.programFileMru.Clear();
		}


		/// <summary>
		/// Load the saved window position and size
		/// </summary>
		private void LoadMainFormPosition()
		{
			_logger.Debug("MainForm.LoadSettings() - Loading stored window position and size.");

			System.IO.FileStream fs = null;

			// Settings are read only while none are loaded yet, so later calls keep the current
			// layout.
			if (settings == null)
			{
				try
				{
					string settingsFile = GARRETRA.Shared.SharedEnvironment.ApplicationDataFolder + @"\Settings.xml";
					if (System.IO.File.Exists(settingsFile))
					{					
						fs = new System.IO.FileStream(settingsFile, System.IO.FileMode.Open);
						SoapFormatter deserializer = new SoapFormatter();
						settings = (Settings)deserializer.Deserialize(fs);
					}
				}
				catch(Exception) 
				{
				}
				finally
				{
					// A missing, unreadable or invalid Settings.xml leads here: the docking layout
					// is reset and the window is maximized.
					if (settings == null)
					{
						settings = new Settings();
						
						//Reset the dock view config
						this.dockingManager.ResetView();

						//Maximize this window
						this.WindowState = FormWindowState.Maximized;
					}
					else
					{
                        Size = new Size(settings.MainFormWidth, settings.MainFormHeight);
						Location = new Point(settings.MainFormLeft, settings.MainFormTop);
						WindowState = settings.MainFormWindowState;

						// To make sure all of the size of the main form is visible within the screen.
						//
						this.StartPosition = FormStartPosition.Manual;
						GARRETRA.SharedUI.UIHelperMethods.VerifyScreenBounds(this);

						//resend the move notification
						SendMessage(this.Handle,0x03,0,0);
					
						//From the settings restore the DockingManager
						dockingManager.SetPersistenceSettings(settings);

						// Tile windows, if requested
						ConfigureWindowTiles(settings.WindowTileOrientation);
					}

					if (fs != null)
						fs.Close();
				}
			}
		}
		/// <summary>
		/// Save the current window settings
		/// </summary>
		private void SaveSettings()
		{
			if(settings == null) return;

			System.IO.FileStream fs = null;

			//When the form is maximized or minimized we do not save these. Instead,
			//use the state before these (ie, normal sate).
			//Note that if we do the wrong thing we loose the initial window size
			//if the user runs with maximized window.
			if (WindowState != FormWindowState.Minimized)
				lastNonMinimizedWindowState = WindowState;
			// RestoreBounds is used when maximized or minimized, so the normal-size bounds are
			// saved rather than the full screen.
			Rectangle normalBounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
			lastNormalLocation = normalBounds.Location;
			lastNormalSize = normalBounds.Size;
            this.settings.MainFormWindowState = lastNonMinimizedWindowState;
			this.settings.MainFormLeft = this.lastNormalLocation.X;
			this.settings.MainFormTop = this.lastNormalLocation.Y;
			this.settings.MainFormWidth = this.lastNormalSize.Width;
			this.settings.MainFormHeight = this.lastNormalSize.Height;
			this.settings.WindowTileOrientation = this.m_WindowTileOrientation;

			//Save the docking manager settings
			dockingManager.GetPersistenceSettings(settings);

			try
			{
				// Make sure the folder exists first
				if(!System.IO.Directory.Exists(GARRETRA.Shared.SharedEnvironment.ApplicationDataFolder))
					System.IO.Directory.CreateDirectory(GARRETRA.Shared.SharedEnvironment.ApplicationDataFolder);

				// FileMode.Create replaces any previous Settings.xml.
				fs = new System.IO.FileStream(GARRETRA.Shared.SharedEnvironment.ApplicationDataFolder + @"\Settings.xml", System.IO.FileMode.Create);
				SoapFormatter serializer = new SoapFormatter();
				serializer.Serialize(fs, settings);
				
			}
			catch(Exception) 
			{
				// Unlike the MRU saves, a failure here reaches the caller after the stream is
				// closed.
				throw;
			}
			finally
			{
				if(fs != null)
					fs.Close();
			}
		}

        /// <summary> Sends out a task load failed notification </summary>
		private void ReportTaskLoadErrors()
		{
			_logger.Debug("MainForm.ReportTaskLoadErrors() - Reporting any errors during task load");

			// The message is shown only when some load error text was collected.
			if (taskLoadError != string.Empty)
			{
				EGMessageBox.Show(this, taskLoadError, appName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}

        /// <summary> Reports to the user that repository is unavailable</summary>
		private void ReportOnDemandConnectionFailed()
		{
			if (MetadataHelper.IsActiveProviderConnected == false)
			{				
				_logger.Debug("MainForm.ReportRepositoryConnectError() - Reporting repository connection");
		
				// Build the message
				string msgHeader = SR.GetString("RepositoryUnavailableWarning");
				string reason1 = SR.GetString("RepositoryUnavailableReason1");
				string reason2 = SR.GetString("RepositoryUnavailableReason2");
				string reason3 = SR.GetString("RepositoryUnavailableReason3");
				string reason4 = SR.GetString("RepositoryUnavailableReason4");
				string helpRef = SR.GetString("RepositoryUnavailableHelp");

				StringBuilder msg = new StringBuilder();
				msg.Append(msgHeader);
				msg.Append(Environment.NewLine);
				msg.Append(Environment.NewLine);
				msg.Append(reason1);
				msg.Append(Environment.NewLine);
				msg.Append(reason2);
				msg.Append(Environment.NewLine);
				msg.Append(reason3);
				msg.Append(Environment.NewLine);
				msg.Append(reason4);
				msg.Append(Environment.NewLine);
				msg.Append(Environment.NewLine);
				msg.Append(helpRef);
		
				EGMessageBox.Show(this, msg.ToString(), appName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}

        /// <summary>Maintains state to be in sync with no project behaviors</summary>
		private void ReportNoProviderState()
		{
			_logger.Debug("MainForm.ReportNoProviderState() - Reporting no provider connection");

			// This only applies when a profile is in use and the provider is not connected.
			if (!MetadataHelper.IsActiveProviderConnected && App.UseAProfile)
			{
				//Check the command line parms
				if (String.IsNullOrEmpty(App.ProfileToOpen))
				{
					// Without a command-line profile, the user is offered the profile manager,
					// except in OnDemandMode.
					if(!SharedEnvironment.OnDemandMode)
					{
						string caption = SR.GetString("RepositoryUnavailableTitle");					
						string msg = SR.GetString("RepositoryUnavailable");

						if(DialogResult.Yes == EGMessageBox.DoNotShowAgain(
							"RepositoryUnavailable",
							this,
							msg,
							caption,						
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Asterisk))
						{
							using(ProfileManagerDlg prfDlg = new ProfileManagerDlg())
							{
								prfDlg.ShowDialog(this);
							}
						}
					}
				}
				else
				{
					// With a command-line profile, only an OK notice naming it is shown. It can be
					// suppressed under its own key.
					string caption = SR.GetString("CmdLineRepositoryUnavailableTitle");					
					string msg = String.Format(SR.GetString("CmdLineRepositoryUnavailable"), App.ProfileToOpen);

					EGMessageBox.DoNotShowAgain(
						"CmdLineRepositoryUnavailable",
						this,
						msg,
						caption,						
						MessageBoxButtons.OK,
						MessageBoxIcon.Asterisk);
				}
			}
		}


		#endregion various application start and shutdown tasks
		#region event handlers

        #region task templates

        /// <summary>
        /// Event handler for the Task click event from the new Task menu
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArg</param>
        private void OnTaskClick(object sender, EventArgs e)
        {
            ToolStripItem item = sender as ToolStripItem;

            if (item != null)
            {
                Guid tskCLSID;
                bool isWizard = false;

                // The Tag must be a TaskItem or a boxed Guid. A Guid tag always launches a
                // non-wizard task.
                if (item.Tag is TaskItem)
                {
                    tskCLSID = ((TaskItem)item.Tag).TaskGuid;
                    isWizard = ((TaskItem)item.Tag).IsWizard;
                }
                else
                {
                    tskCLSID = (Guid)item.Tag;
                }

                LaunchTask(null, tskCLSID, isWizard, string.Empty, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Event handler for a task that is a Task Template to be opened by the user
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArg</param>
        private void OnTaskTemplateItemClicked(object sender, EventArgs e)
        {
            ToolStripItem item = sender as ToolStripItem;

            if (item != null)
            {
                try
                {
                    string filename = item.Tag as string;

                    if (filename == null)
                        return;

                    bool isWizard = false;
                    GARRETRA.Shared.TaskTemplateManagement mgmt = new GARRETRA.Shared.TaskTemplateManagement(filename, new TaskIcons(taskReg));

                    Guid tskCLSID = new Guid(mgmt.Task_CLSID);

                    try
                    {
                        // The task type is compared case-insensitively. A wizard task only
                        // launches as a wizard when its add-in has more than one view type.
                        if (mgmt.TaskType.ToUpper() == "WIZARD")
                        {
                            AddIn task = taskReg.ElementInfo(mgmt.Task_CLSID);
                            if (task.ViewTypes.Length > 1)
                                isWizard = true;
                        }

                    }
                    catch (Exception ex)
                    {
                        // A lookup failure is shown, and the task still launches as a non-wizard.
                        MessageBox.Show(ex.Message);
                    }

                    LaunchTask(null, tskCLSID, isWizard, mgmt.XML, mgmt.Name, mgmt.FullPathName);
                }
                catch (ArgumentException excp)
                {
                    MessageBox.Show(this, excp.Message, appName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
        #endregion task templates

        #endregion
        #endregion methods

        #endregion operations
    }
}
