using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;

using log4net;

using GARRETRA.EG.Controls.Parameters;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.Options;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.EG.SDS.Model;
using GARRETRA.EG.SDS.Model.Proxies;
using GARRETRA.EG.SDS.Views;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.Utilities;
using GARRETRA.Shared.AddIns;
using GARRETRA.Shared.FileSelectionDialogs;

namespace GARRETRA.EG.JalraLin
{
	#region Class JalraLin...
	/// <summary>
	/// (MDI) parent window for the Enterprise Guide application
	/// </summary>
	public sealed partial class MainForm : System.Windows.Forms.Form
	{

		#region SDS View Control Event Handling
		private void OnSDSViewErrorOccurred(object sender, ViewEventArgs e)
		{
			EGMessageBox.Show(e.Exception.Message);
		}
		#endregion

		#region MetadataConfiguration event handling
		private delegate void DisplayDelegate(Collection items);

		private void BeginFetchingSdsCollections()
		{
			_logger.Debug("MainForm.GetSDSCollections() - Entering.");

			// Both fetches run on separate pool threads at the same time, and each waits for the
			// UI on its own, so neither one holds up the other.
			ThreadPool.QueueUserWorkItem(GetGARRETRAFoldersCollection);
			ThreadPool.QueueUserWorkItem(GetSdsServersCollection);

			_logger.Debug("MainForm.GetSDSCollections() - Leaving.");
		}

		private void GetGARRETRAFoldersCollection(object state)
		{
			// When offline, the status text is set and the method returns without waiting on
			// uiDone and without fetching.
			if (!MetadataHelper.IsActiveProviderConnected)
			{
				dockingManager.SetLoadingStatus(1, SR.GetString("NotConnectedStatus"));
				return;
			}
			_logger.Debug("MainForm.GetGARRETRAFoldersCollection()");
			// Assuming stored processes are in the GARRETRA Folders hierarchy, this is the most efficient way to get
			// them. (Providers that don't follow norms are not expected to have stored processes.)
			try
			{
				// The GARRETRA Folder view is insignificant in comparison to the GARRETRA Servers and Files.
				// SDS recognizes this, and offers up the app a way to exclude these hierarchies from
				// early, automatic population. However, this app demands to see the hierarchies
				// (particularly the Stored Processes, which are needed to build the Tasks menu).
				// So, with great anticipation, we ask SDS to open these mostly IRRELEVANT
				// hierarchies. Get ready for a bit of a wait.
				Collection folders = MetadataHelper.Broker.Root.GetDeferredCollection(typeof(OMFolder));

				// The slow deferred-collection fetch above runs before this wait, so it overlaps
				// UI startup; only the display step waits for the UI to signal it has loaded.
				uiDone.WaitOne(); // Once the UI has loaded, we're willing to put in front of it
				dockingManager.SetLoadingStatus(1, String.Empty);	// Clear the "Loading..." text (this also signifies it will now be long loading)

				// BeginInvoke hands Display to the view's UI thread and returns at once; this pool
				// thread never waits for the view to be filled.
				garretraFolderView.BeginInvoke(new DisplayDelegate(garretraFolderView.Display), new object[] { folders });
			}
			catch (Exception e)
			{
				// If for some reason this view can't be populated (for example because we're connected to a provider with no Actions), then just disable it. It isn't critical.
				if (!garretraFolderView.IsDisposed && garretraFolderView.IsHandleCreated)
				{
					dockingManager.SetLoadingStatus(1, SR.GetString("StoredProcessesUnavailable"));
				}
				_logger.Error("GetGARRETRAFoldersCollection() - Error getting stored processes.", e);
			}
		}

		private void GetSdsServersCollection(object state)
		{
			_logger.Debug("MainForm.GetSdsServersCollection().");
			// This is really all the app is interested in at this point in its life
			try
			{
				uiDone.WaitOne();	// Once the UI has loaded, we're willing to put in front of it
				// First, restore the view's filter settings (which were deliberately wiped out during startup)
				serverView.Filter = GARRETRA.EG.SDS.Views.View.eFilter.LogLibs | GARRETRA.EG.SDS.Views.View.eFilter.LogSvcs | GARRETRA.EG.SDS.Views.View.eFilter.ServerComponents;

				if (!MetadataHelper.IsActiveProviderConnected)
				{
					serverView.Filter |= GARRETRA.EG.SDS.Views.View.eFilter.HideConnectionsNotConnected;
				}
				serverView.Filter |= GARRETRA.EG.SDS.Views.View.eFilter.HideLogProcessingMacros; // Otherwise get add'l indirect initialization of SYSLOGMAC macro (for GARRETRA_SYSLOG_GENERATION), causing delay and possible errors

				// OK, we're presenting stuff to the user now, so clear the training wheels
				dockingManager.SetLoadingStatus(2, String.Empty);

				serverView.BeginInvoke(new DisplayDelegate(serverView.Display), new object[] { MetadataHelper.Broker.Root });
			}
			catch (Exception e)
			{
				// SDR or nomadic folder not installed
				string errorMessage = e.Message;
				if (errorMessage.IndexOf("0x80040234") != -1)
				{
					errorMessage += " -- Repository schema is back-level compared to repository engine.  Use the SASDBMnt tool to update your repository file.  (See the Administration Guide for details.)";
				}

				if (!serverView.IsDisposed && serverView.IsHandleCreated)
				{
					dockingManager.SetLoadingStatus(2, "Error: " + errorMessage);
				}
				_logger.Error("GetSdsServersCollection() - Error getting servers.", e);
			}
		}


		private delegate void ProviderChangingDelegate(GARRETRA.EG.SDS.Metadata.ProviderChangeEventArgs e);
		private delegate void HandleProviderChangeDelegate(bool providerIsConnected);

		private void MetadataConfiguration_ProviderChanging(object sender, GARRETRA.EG.SDS.Metadata.ProviderChangeEventArgs e)
		{
			HandleProviderChanging(e);
		}

		private void HandleProviderChanging(GARRETRA.EG.SDS.Metadata.ProviderChangeEventArgs e)
		{
            //first, check to see if we are trying to invoke into a form that is not running on the main thread (Python or C# API)
            if (this.InvokeRequired)
            {
                //we are not running on the correct thread, so we must invoke onto the correct thread before attempting to touch any gui or shared storage
                this.Invoke(new ProviderChangingDelegate(HandleProviderChanging), e);
                return;
            }

			// A Cancel here stops the change before any panel or view is touched.
			if (NotifyUserOfRepositoryChange() == DialogResult.Cancel)
			{
				e.Cancel = true;
				return;
			}
			if (project != null)
			{
				// close any open windows (Prompts, Options..., etc.)
				for (int i = AllContentPanels.Count - 1; i >= 0; i--)
				{
					if (!AllContentPanels[i].UnassignAndCloseAllViews(false))
					{
						e.Cancel = true;
						return;
					}
				}

				// Make a copy of the list of open documents so we can walk the copy since we are going to be elimintating entries from the list.
				List<ContentViewPanel> viewsCopy = new List<ContentViewPanel>();
				foreach (ContentViewPanel view in m_CachedViewPanels)
				{
					viewsCopy.Add(view);
				}

				foreach (ContentViewPanel view in viewsCopy)
				{
					// As with the panels, the first view that refuses to close cancels the change,
					// and the remaining views stay open.
					if (!view.UnassignAndCloseElementView())
					{
						e.Cancel = true;
						return;
					}
				}
			}
		}

		private void MetadataConfiguration_ProviderConnected(object sender, GARRETRA.EG.SDS.Metadata.Provider provider)
		{
			bool isConnected = false;
			// A null provider is treated as disconnected.
			if (provider != null)
			{
				isConnected = provider.IsConnected;
			}

			HandleProviderChange(isConnected);
		}

		private void HandleProviderChange(bool providerIsConnected)
		{
            //first, check to see if we are trying to invoke into a form that is not running on the main thread (Python or C# API)
            if (this.InvokeRequired)
            {
                //we are not running on the correct thread, so we must invoke onto the correct thread before attempting to touch any gui or shared storage
				this.BeginInvoke(new HandleProviderChangeDelegate(HandleProviderChange), providerIsConnected);
                return;
            }

			// Update modat flags based on current user
			UpdateRepositoryInEGEnvironment();

			// various other things...
			taskListView.Clear();       // Empty list, so we don't get into trouble with tasks that don't appear to be connected to the new provider

            // if provider lost, keep the cached actions until the provider changes
            if (!providerIsConnected)
                ActionProxy.ForceCacheUntilProviderChange();

			CreateTaskMenus(true, true, true);	// tasks must be created before we decide what to do about context-sensitive connect/browse, since standard data tasks affect decision
			RecreateContextualToolStrips(false); // don"t update size
			UpdateMenuItemsForUserRoles();
			UpdateOptionsForUserRoles();
			InitializeStdDataTasks();		// ...so must be done after tasks
			taskListView.AddTasks(taskReg, MetadataHelper.Broker);

			// Refetched only after tasks and role-based menus are rebuilt for the new provider.
			BeginFetchingSdsCollections();
			UpdateContextSensitiveConnectAndSelectServer();

            bool hasPermissionToSaveProject = false;
            // The LocalCopy action is checked when the provider defines it; otherwise the plain
            // save action decides. The same applies to Save As below.
            if (ActionProxy.ActionExists(eProgID.ProjectSaveLocalCopy))
                hasPermissionToSaveProject = ActionProxy.IsAuthorized(eProgID.ProjectSaveLocalCopy);
            else
                hasPermissionToSaveProject = ActionProxy.IsAuthorized(eProgID.ProjectSave);

            bool hasPermissionToSaveProjectAs = false;
            if (ActionProxy.ActionExists(eProgID.ProjectSaveAsLocalCopy))
                hasPermissionToSaveProjectAs = ActionProxy.IsAuthorized(eProgID.ProjectSaveAsLocalCopy);
            else
                hasPermissionToSaveProjectAs = ActionProxy.IsAuthorized(eProgID.ProjectSaveAs);
			
            bool hasPermissionToOpenClient = ActionProxy.IsAuthorized(eProgID.ClientConnect);

            // Desktop projects count as allowed if any one of save, save-as or client-connect is
            // authorised. With none, a warning is shown that the user can suppress for good.
            bool hasPermissionForDesktopProjects = (hasPermissionToSaveProject || hasPermissionToSaveProjectAs || hasPermissionToOpenClient);

			if (!hasPermissionForDesktopProjects)
			{
				string message = SR.GetString("SaveNewProjectChangesWillBeLost");
				EGMessageBox.DoNotShowAgain(@"SaveProjectChangesWillBeLost", this, message, appName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
			}
		}

		// Shows only the main menu items the user's roles allow (the contextual tool bars are built with the same checks).
		private void UpdateMenuItemsForUserRoles()
		{
			tsiFilePublish.Visible = ActionProxy.IsAuthorized(Broker.PublishingID);
			tsiFileNewStoredProcess.Visible = ActionProxy.IsAuthorized(eProgID.kProgID_CreateStoredProcess);
			tsiFileSchedule.Visible = ActionProxy.IsAuthorized(eProgID.ActionProjectScheduling);
			tsiTasksDataAppendTable.Visible = ActionProxy.IsAuthorized(eProgID.AppendTables);
			tsiFileSendToJmp.Visible = ActionProxy.IsAuthorized(eProgID.kProgID_SendToJmp);
			tsiFileSendToEmail.Visible = ActionProxy.IsAuthorized(eProgID.EMSENDMAIL);
			tsiProgramSelectServer.Visible = ActionProxy.IsAuthorized(Broker.JobExecutionID);
			tsiFileSaveProject.Visible = ActionProxy.IsAuthorized(eProgID.ProjectSave) || ActionProxy.IsAuthorized(eProgID.ProjectSaveLocalCopy);
			tsiFileSaveProjectAs.Visible = ActionProxy.IsAuthorized(eProgID.ProjectSaveAs) || ActionProxy.IsAuthorized(eProgID.ProjectSaveAsLocalCopy);
		}

		private void UpdateOptionsForUserRoles()
		{

			if (!ActionProxy.IsAuthorized(eProgID.ContentRolePdfInternal))
				EGOptions.Instance.PdfGenerate = false;

			if (!ActionProxy.IsAuthorized(eProgID.ContentRoleRtfInternal))
				EGOptions.Instance.RtfGenerate = false;

			// When HTML is denied, the viewer setting is also moved off its current value, not
			// just generation turned off.
			if (!ActionProxy.IsAuthorized(eProgID.ContentRoleHtmlInternal))
			{
				EGOptions.Instance.HtmlViewer = ViewerType.IEInEG;
				EGOptions.Instance.HtmlGenerate = false;
			}

			// Only a stored-process destination whose own content role is denied is reset to None.
			// Other destinations, and allowed ones, are left as they are.
			switch (EGOptions.Instance.StoredProcessOdsDestination)
			{
				case OdsDestination.Html:
					if (!ActionProxy.IsAuthorized(eProgID.ContentRoleHtmlInternal))
						EGOptions.Instance.StoredProcessOdsDestination = OdsDestination.None;
					break;
				case OdsDestination.Rtf:
					if (!ActionProxy.IsAuthorized(eProgID.ContentRoleRtfInternal))
						EGOptions.Instance.StoredProcessOdsDestination = OdsDestination.None;
					break;
				case OdsDestination.Pdf:
					if (!ActionProxy.IsAuthorized(eProgID.ContentRolePdfInternal))
						EGOptions.Instance.StoredProcessOdsDestination = OdsDestination.None;
					break;
				default:
					break;
			}
		}

		private void UpdateRepositoryInEGEnvironment()
		{
            bool isRestrictedUser = false;
            if (MetadataHelper.IsActiveProviderConnected)
            {
                m_StatusBar.UpdateStatusBarRepositoryPanel();

                // Determine if this is a restricted user based on any of the checks failing.
                Collection allActions = MetadataHelper.Broker.Root.Actions;

                // A single unauthorised action makes the user restricted. An empty action list, or
                // no connection at all, leaves the user unrestricted.
                foreach (object item in allActions)
                {
                    GARRETRA.EG.SDS.Model.Action action = (GARRETRA.EG.SDS.Model.Action)item;

                    if (!action.Authorized)
                    {
                        isRestrictedUser = true;
                        break;
                    }
                }
            }
            else
            {
				m_StatusBar.UpdateStatusBarRepositoryPanelNotConnected();
            }

			m_StatusBar.UserIsRestricted = isRestrictedUser;
		}

		private DialogResult NotifyUserOfRepositoryChange()
		{
            if (project == null)
            {
                return DialogResult.OK;
            }
  
			IList<Element> elements = project.GetElementList();
			// The user is asked only if the project holds at least one element that is neither
			// Html nor Unknown. An empty project, or one with only those types, gets OK without
			// any prompt.
			if (elements != null && elements.Count > 0)
			{
				foreach (Element element in elements)
				{
					if (element.Type != ElementType.Html && element.Type != ElementType.Unknown)
					{
						return EGMessageBox.Show(this, SR.GetString("ProjectMetadataProviderChanged"), appName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
					}
				}
			}
			return DialogResult.OK;
		}
		#endregion

		#region ProjectManager (JobManager) Event Handling
		private void JobManagerJobError(object sender, JobMessageEventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new EventHandler<JobMessageEventArgs>(JobManagerJobError), sender, e);
				return;
			}
			string message = null;
			if (e.MessageSource == MessageSource.StoredProcess)
			{
				message = String.Format(SR.GetString("ExecutionErrorStoredProcess"), e.Job.Label);
			}
			else if (e.MessageSource == MessageSource.Workspace)
			{
				message = String.Format(SR.GetString("ExecutionErrorWorkspace"), e.Job.Label);
			}
			// A message exists only for StoredProcess and Workspace sources. Errors from any other
			// source show nothing here.
			if (message != null && message.Length > 0)
			{
				// Log info specific to the job
				message = message + Environment.NewLine + e.Message;

				// Display the message
				IWin32Window window = null;
				// Without a live handle there is no owner window, so null is passed.
				if (this.IsHandleCreated && !this.IsDisposed)
				{
					window = this;
				}
				App.ShowErrorMessage(window, message + Environment.NewLine + Environment.NewLine);
			}
		}

		private delegate void marshalJobManagerJobAddedHandler();
		private delegate void marshalJobRemovedHandler();

		private void JobManagerJobAdded(object sender, JobQueueEventArgs e)
		{
			if (this.InvokeRequired)
			{
				// The event args are dropped; the marshalled handler needs only the job manager's
				// own state.
				this.BeginInvoke(new marshalJobManagerJobAddedHandler(MarshaledJobManagerJobAdded));
				return;
			}
			MarshaledJobManagerJobAdded();
		}

		private void MarshaledJobManagerJobAdded()
		{
			// UpdateContextSensitiveStop is called on every added job, even when Stop was already
			// enabled.
			if (!tsiProgramStop.Enabled)
				tsiProgramStop.Enabled = true;

			UpdateContextSensitiveStop(true);
		}

		private void JobManagerJobRemoved(object sender, JobQueueEventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new marshalJobRemovedHandler(MarshaledJobRemoved));
				return;
			}
			MarshaledJobRemoved();
		}

		private void MarshaledJobRemoved()
		{
			if (tsiProgramStop.Enabled)
			{
				// Wait until last job is removed from the job queue.
				if (JobManager.ActiveJobCount <= 0)
				{
					tsiProgramStop.Enabled = false;
					UpdateContextSensitiveStop(false);
				}
			}
		}

		private void JobManagerWorkspaceServerInitializing(object sender, WorkspaceServerInitializationEventArgs e)
		{
			// Initialize the workspace with the user configured GARRETRA Code.
			if (options.InsertGARRETRACodeOnServerConnect)
			{
				// With the option off, InitializationCode is left as the event supplied it.
				e.InitializationCode = options.OnServerConnectGARRETRACode;
			}
		}

		private void PromptForCredentials(object reserved, GARRETRA.EG.DataAccess.Credentials.PromptEventArgs e)
		{
			_logger.Debug("PromptForCredentials() - Entering.");
			_logger.Debug(Environment.StackTrace.ToString(CultureInfo.InvariantCulture));
			// The BeginInvoke calls made while prompting need a window handle, so this loops until
			// one exists. Off the UI thread it polls every 100 ms; on it, it pumps messages so the
			// handle can be created.
			while (!IsHandleCreated)
			{
				if (InvokeRequired)
				{
					Thread.Sleep(100);
				}
				else
				{
					Application.DoEvents();
				}
			}

			// Must run the dialog on a STA thread as the WSShell requires it.
			if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
			{
				MarshaledPromptForCredentials(e);
			}
			else
			{
				DialogRunner runner = new DialogRunner(e, MarshaledPromptForCredentials);
				runner.RunOnAnStaThread();
			}
		}

		private void MarshaledPromptForCredentials(object state)
		{
			// This is to watch for a rare, but possible async caller to this code.
			lock (_credentialDialogLock)
			{
				GARRETRA.EG.DataAccess.Credentials.PromptEventArgs e = state as GARRETRA.EG.DataAccess.Credentials.PromptEventArgs;

				// For the moment I'm disabling the main app window until
				// we fully work out an async event system such that we don't
				// become deadlocked.  At the moment there seems to be a race
				// condition if the user had the FileOpenSaveAs dialog busy
				// and none of the stuff I try to activate will bring focus
				// away from it until after I'm done with the login dialog
				// and have re-enabled everything.
				_weArePromptingSoDontMakeABlockingCallIntoBrokerExclamation = true; // Must be done on the UI thread
				// Queued rather than invoked, so this (possibly non-UI) thread does not block on
				// the UI thread while the dialog is about to open.
				this.BeginInvoke(new ThreadStart(DisableForm), null);

				try
				{
					using (GARRETRA.EG.DataAccess.Credentials.Forms.CredentialsDialog dialog = new GARRETRA.EG.DataAccess.Credentials.Forms.CredentialsDialog(e))
					{
						dialog.ShowDialog();
					}
				}
				finally
				{
					_weArePromptingSoDontMakeABlockingCallIntoBrokerExclamation = false; // Must be done on the UI thread
					this.BeginInvoke(new ThreadStart(EnableForm), null);
				}
			}
		}

		// It's a "bad idea" to block all windows in a single process. This will cause dead locks if another thread requires access
		// (specifically the MetadataMarshal thread). However in this case all activity on the background thread is blocked until
		// all processing has finished on the foreground thread so we are pretty safe. NB the MetadataMarshal fetching thread is 
		// already blocked when requesting a connection, so it's quite safe to work with here.
		private void DisableForm()
		{
			this.Enabled = false;
			if (FileDialogBase.CurrentFileSelectionDialog != null)
			{
				FileDialogBase.CurrentFileSelectionDialog.Enabled = false;
			}
		}

		private void EnableForm()
		{
			// The file dialog is activated after the main form, so it ends up in front of it
			// again.
			this.Enabled = true;
			Activate();
			this.BringToFront();
			if (FileDialogBase.CurrentFileSelectionDialog != null)
			{
				FileDialogBase.CurrentFileSelectionDialog.Enabled = true;
				FileDialogBase.CurrentFileSelectionDialog.Activate();
				FileDialogBase.CurrentFileSelectionDialog.BringToFront();
			}
		}

		private void PromptForDatasetCredentials(object reserved, GARRETRA.EG.DataAccess.Credentials.DataSetPromptEventArgs e)
		{
			_logger.Debug("PromptForDatasetCredentials() - Entering");
			_logger.Debug(Environment.StackTrace.ToString(CultureInfo.InvariantCulture));

			// Must run the dialog on a STA thread as the WSShell requires it.
			if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
			{
				MarshaledPromptForDatasetCredentials(e);
			}
			else
			{
				DialogRunner runner = new DialogRunner(e, MarshaledPromptForDatasetCredentials);
				runner.RunOnAnStaThread();
			}
		}

		private void MarshaledPromptForDatasetCredentials(object state)
		{
			GARRETRA.EG.DataAccess.Credentials.DataSetPromptEventArgs e = state as GARRETRA.EG.DataAccess.Credentials.DataSetPromptEventArgs;

			// For the moment I'm disabling the main app window until
			// we fully work out an async event system such that we don't
			// become deadlocked.  At the moment there seems to be a race
			// condition if the user had the FileOpenSaveAs dialog busy
			// and none of the stuff I try to activate will bring focus
			// away from it until after I'm done with the login dialog
			// and have re-enabled everything.
			_weArePromptingSoDontMakeABlockingCallIntoBrokerExclamation = true; // Must be done on the UI thread

			// Unlike the server credential prompt, the main window and the file dialog stay
			// enabled while this dialog is shown.
			using (GARRETRA.EG.DataAccess.Credentials.Forms.CredentialsDialog dialog = new GARRETRA.EG.DataAccess.Credentials.Forms.CredentialsDialog(e))
			{
				dialog.ShowDialog();
			}

			_weArePromptingSoDontMakeABlockingCallIntoBrokerExclamation = false; // Must be done on the UI thread
		}
		#endregion

		#region InitializeComponent() and Dispose()
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.DockPanelLeft = new System.Windows.Forms.SplitContainer();
            this.SplitterLeft = new System.Windows.Forms.Splitter();
            this.DockPanelRight = new System.Windows.Forms.SplitContainer();
            this.SplitterRight = new System.Windows.Forms.Splitter();
            this.DockPanelCenter = new System.Windows.Forms.SplitContainer();
            this.AutoHideToolStripLeft = new System.Windows.Forms.ToolStrip();
            this.AutoHideToolStripRight = new System.Windows.Forms.ToolStrip();
            this.DockPanelLeft.SuspendLayout();
            this.DockPanelRight.SuspendLayout();
            this.DockPanelCenter.SuspendLayout();
            this.SuspendLayout();
            // 
            // DockPanelLeft
            // 
            this.DockPanelLeft.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.DockPanelLeft, "DockPanelLeft");
            this.DockPanelLeft.MinimumSize = new System.Drawing.Size(100, 0);
            this.DockPanelLeft.Name = "DockPanelLeft";
            // 
            // DockPanelLeft.Panel1
            // 
            this.DockPanelLeft.Panel1.BackColor = System.Drawing.SystemColors.ControlLight;
            // 
            // DockPanelLeft.Panel2
            // 
            this.DockPanelLeft.Panel2.BackColor = System.Drawing.SystemColors.ControlLight;
            this.DockPanelLeft.TabStop = false;
            // 
            // SplitterLeft
            // 
            resources.ApplyResources(this.SplitterLeft, "SplitterLeft");
            this.SplitterLeft.Name = "SplitterLeft";
            this.SplitterLeft.TabStop = false;
            // 
            // DockPanelRight
            // 
            resources.ApplyResources(this.DockPanelRight, "DockPanelRight");
            this.DockPanelRight.Name = "DockPanelRight";
            // 
            // DockPanelRight.Panel1
            // 
            this.DockPanelRight.Panel1.BackColor = System.Drawing.SystemColors.ControlLight;
            // 
            // DockPanelRight.Panel2
            // 
            this.DockPanelRight.Panel2.BackColor = System.Drawing.SystemColors.ControlLight;
            this.DockPanelRight.TabStop = false;
            // 
            // SplitterRight
            // 
            resources.ApplyResources(this.SplitterRight, "SplitterRight");
            this.SplitterRight.Name = "SplitterRight";
            this.SplitterRight.TabStop = false;
            // 
            // DockPanelCenter
            // 
            resources.ApplyResources(this.DockPanelCenter, "DockPanelCenter");
            this.DockPanelCenter.Name = "DockPanelCenter";
            // 
            // DockPanelCenter.Panel1
            // 
            this.DockPanelCenter.Panel1.BackColor = System.Drawing.SystemColors.Control;
            // 
            // DockPanelCenter.Panel2
            // 
            this.DockPanelCenter.Panel2.BackColor = System.Drawing.SystemColors.ControlLight;
            this.DockPanelCenter.TabStop = false;
            // 
            // AutoHideToolStripLeft
            // 
			this.AutoHideToolStripLeft.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.AutoHideToolStripLeft, "AutoHideToolStripLeft");
			this.AutoHideToolStripLeft.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.AutoHideToolStripLeft.Name = "AutoHideToolStripLeft";
			this.AutoHideToolStripLeft.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.AutoHideToolStripLeft.TextDirection = System.Windows.Forms.ToolStripTextDirection.Vertical90;
			// 
			// AutoHideToolStripRight
			// 
			this.AutoHideToolStripRight.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.AutoHideToolStripRight, "AutoHideToolStripRight");
			this.AutoHideToolStripRight.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.AutoHideToolStripRight.Name = "AutoHideToolStripRight";
			this.AutoHideToolStripRight.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.AutoHideToolStripRight.TextDirection = System.Windows.Forms.ToolStripTextDirection.Vertical90;
			// 
			// MainForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CausesValidation = false;
			this.Controls.Add(this.DockPanelCenter);
			this.Controls.Add(this.SplitterRight);
			this.Controls.Add(this.DockPanelRight);
			this.Controls.Add(this.SplitterLeft);
			this.Controls.Add(this.DockPanelLeft);
            this.Controls.Add(this.AutoHideToolStripLeft);
			this.Controls.Add(this.AutoHideToolStripRight);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.IsMdiContainer = true;
            this.KeyPreview = true;
            this.Name = MAINFORM_TAG;
            this.DockPanelLeft.ResumeLayout(false);
            this.DockPanelRight.ResumeLayout(false);
            this.DockPanelCenter.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		#region TempData Warning Dialog...
		/// <summary>
		/// This method shows the TempWarningDialog if Temp data is found.  It returns true if the user cancelled
		/// out of the dialog.  In which case, the calling function should not proceed with the save.
		/// </summary>
		private void ShowTempDataDialogIfNeeded(ref bool bSave, out bool bPromptToSave, out bool bUserCancelled)
		{
			// Assume user hasn't cancelled.
			bUserCancelled = false;

			// Assume we should prompt.
			bPromptToSave = true;

			// Don't prompt if the user does not want to be prompted.
			if (options.AutoTempDataSave)
			{
				try
				{
					IList<Data> dataList = project.GetTemporaryDataList();
					// The warning dialog appears only when auto temp-data saving is on and the
					// project has at least one temporary data item. Only then is bPromptToSave
					// cleared, because this dialog already asks.
					if (dataList != null && dataList.Count > 0)
					{
						using (TempDataWarningDlg warningDialog = new TempDataWarningDlg())
						{
							// Don't prompt, because we already are!
							bPromptToSave = false;

							// Give the dialog the necessary info.
							warningDialog.TempDataList = dataList;
							warningDialog.Project = project;
							warningDialog.SaveMode = bSave;

							// Show the dialog.
							DialogResult dialogResult = warningDialog.ShowDialog(this);

							if (dialogResult == DialogResult.Cancel)
							{
								// User cancelled.  Tell the calling function.
								bUserCancelled = true;

								// Don't save.
								bSave = false;
							}
							else
							{
								// User did NOT cancel.  Tell calling function to continue save if the user says Yes.
								bSave = (dialogResult == DialogResult.Yes);
							}
						}
					}
				}
                catch (Exception e)
				{
					_logger.Warn("Error in Getting temp data", e);
					// Prompt user, but continue with save if they say OK.
					string message = SR.GetString("TempDataErrorWarning");
					// If reading the temp data fails, bSave keeps the value passed in and
					// bPromptToSave stays true. Only a Cancel in this message box stops the
					// caller.
					bUserCancelled = (System.Windows.Forms.DialogResult.Cancel == MessageBox.Show(this, message, appName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning));
				}				
			}
		}
		#endregion

		#region Run Callsbacks...
		private bool CanICloseNowCallback(SubmitableElement se, System.Windows.Forms.IWin32Window Owner)
		{
			if (se == null)
			{
				throw (new ArgumentNullException("se", "SubmitableElement cannot be null"));
			}

			// Always and Never set the answer without asking and let the task run.
			if (options.ReplaceResults == ReplaceMode.Always)
			{
				se.UserWantsToReplaceResults = SubmitableElement.eReplaceResults.Yes;
				return true;
			}
			if (options.ReplaceResults == ReplaceMode.Never)
			{
				se.UserWantsToReplaceResults = SubmitableElement.eReplaceResults.No;
				return true;
			}
			if (options.ReplaceResults == ReplaceMode.Ask)
			{
				// Only need to ask if there are some existing results.
				if (se.HasExistingResults() && se.UserWantsToReplaceResults != SubmitableElement.eReplaceResults.Yes)
				{
					// Ask the user if the results can be replaced.
					string elementLabel = se.Label;
					string newUniqueElementLabel = project.GetUniqueName(elementLabel);

					string taskReplaceResultsMessageFormat = SR.GetString("TaskReplaceResultsMessage.Format.Text");
					string taskReplaceResultsMessageText = String.Format(taskReplaceResultsMessageFormat, newUniqueElementLabel);

					DialogResult newResponse = MessageBox.Show(Owner,
																taskReplaceResultsMessageText,
																appName,
																MessageBoxButtons.YesNoCancel,
																MessageBoxIcon.Question);

					// Cancel resets the answer to NotSet, so the next run asks again, and returns
					// false so the task does not run.
					if (newResponse == DialogResult.Cancel)
					{
						// Tell the task to not run!
						se.UserWantsToReplaceResults = SubmitableElement.eReplaceResults.NotSet;
						return false;
					}
					else
					{
						// Let the task run.
						se.UserWantsToReplaceResults = (newResponse == DialogResult.Yes) ? SubmitableElement.eReplaceResults.Yes : SubmitableElement.eReplaceResults.No;
					}
				}
			}
			// Task should continue to run.
			return true;
		}
		#endregion

		#region OpenNewQuery...
		private DialogResult OpenNewQuery(Query q)
		{
			// Open the query builder with this query...
			// It will use the working query object...
			DialogResult retVal = DialogResult.Cancel;
			using (QueryBuilder queryForm = new QueryBuilder(q, options))
			{

				// Give the query builder a callback to check to see if we can run this element.
				queryForm.CanICloseNowCallback = new CanICloseNow(CanICloseNowCallback);

				queryForm.ShowOptionsCallback = new ShowOptions(ShowOptionsCallbackHandler);

				queryForm.ShowMacroManagerCallback = new ShowMacroManager(ShowMacroManager);

				queryForm.AllowJoinTables = ActionProxy.IsAuthorized(eProgID.QryCreateSqlTasks);

				queryForm.AllowModifyOutputData = ActionProxy.IsAuthorized(eProgID.QryAllowReplace);

				// The new query is registered as a new parameterizable element only while the
				// builder is open; the finally block always clears that list again.
				project.Parameters.AddNewParameterizableElement(q);

				// The builder offers the tables of the query's project: the new query's, though it joins it only on OK.
				q.Project = project;

				try
				{
					queryForm.ShowDialog(this);
					Application.DoEvents();
					// OK adds the query to the project and applies a label changed in the builder.
					// Cancel disposes it. Any other result does neither.
					if (queryForm.DialogResult == DialogResult.OK)
					{
						// OK...
						project.AddElement(q);
						q.OnUpdateView(new EventArgs());
						if (queryForm.NewQueryLabel != q.Label)
						{
							project.RenameElement(q, queryForm.NewQueryLabel);
						}
						retVal = queryForm.DialogResult;
					}
					if (queryForm.DialogResult == DialogResult.Cancel)
					{
						q.Dispose();
					}
					if (queryForm.RunNow)
					{
						RunSubmitableElement(q, false, null);
					}
				}
				finally
				{
					project.Parameters.ClearNewElementList();
				}
			}
			return retVal;
		}

		/// <summary>
		/// Makes a query on the active data (in its process flow) and opens the query builder on it.
		/// </summary>
		private void CreateQueryFromActiveData()
		{
			if (project == null)
			{
				return;
			}
			Element data = ActiveData;
			// The query goes into the active data's container, or into the default process flow
			// when no data is active.
			OpenNewQuery(new Query(project.GetDefaultTaskName(TaskType.QUERY), data != null ? data.Container : GetDefaultProcessFlow().ID, data as ITaskInput));
		}

		/// <summary>
		/// Opens the query builder on a query of the project: OK keeps the changes, Cancel takes the old
		/// settings back, Run keeps them and runs the query.
		/// </summary>
		private void OpenExistingQuery(Query q)
		{
			if (q == null)
			{
				return;
			}

			// The state is captured before BeginTask, so a Cancel can take the query back to
			// exactly how it was before the builder opened.
			string savedState = ElementState.Capture(q);
			bool runNow = false;
			q.BeginTask();
			try
			{
				using (QueryBuilder queryForm = new QueryBuilder(q, options))
				{
					queryForm.CanICloseNowCallback = new CanICloseNow(CanICloseNowCallback);
					queryForm.ShowOptionsCallback = new ShowOptions(ShowOptionsCallbackHandler);
					queryForm.ShowMacroManagerCallback = new ShowMacroManager(ShowMacroManager);
					queryForm.AllowJoinTables = ActionProxy.IsAuthorized(eProgID.QryCreateSqlTasks);
					queryForm.AllowModifyOutputData = ActionProxy.IsAuthorized(eProgID.QryAllowReplace);

					if (queryForm.ShowDialog(this) == DialogResult.OK)
					{
						if (queryForm.NewQueryLabel != q.Label)
						{
							project.RenameElement(q, queryForm.NewQueryLabel);
						}
						runNow = queryForm.RunNow;
					}
					else
					{
						ElementState.Restore(q, savedState);
						// Restoring the state can change what shortcuts point at, so their
						// associations are refreshed.
						project.UpdateShortcutAssociations(q);
					}
					q.OnUpdateView(EventArgs.Empty);
				}
			}
			finally
			{
				// EndTask runs even if the builder throws.
				q.EndTask();
			}

			// The run starts only after EndTask, outside the task bracket, and only when the
			// dialog ended with OK.
			if (runNow)
			{
				RunSubmitableElement(q, false, null);
			}
		}
		#endregion
	}
	#endregion
}
