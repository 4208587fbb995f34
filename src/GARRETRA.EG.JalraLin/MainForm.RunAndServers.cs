#region Imports

using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Globalization;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Resources;
using GARRETRA.EG.Options;
using GARRETRA.EG.InstallInfo;
using GARRETRA.EG.Utilities;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.EG.Controls.EGProjectTreeView;
using GARRETRA.EG.Controls.StyleEditor;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.DataAccess.Credentials;
using GARRETRA.EG.SDS;
using GARRETRA.EG.SDS.Metadata;
using MetadataException = GARRETRA.EG.SDS.Metadata.MetadataException;
using GARRETRA.EG.SDS.Model;
using GARRETRA.EG.SDS.Views;
using GARRETRA.EG.SDS.Dialogs;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.StoredProcessAuthoring;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.Shared;
using GARRETRA.Shared.AddIns;
using GARRETRA.Shared.FileSelectionDialogs;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;




using log4net;


using GARRETRA.SharedImages;
using GARRETRA.EG.DataAccess.OpenDialogs;





using System.Reflection;

using System.Text;




using System.Runtime.InteropServices;

using System.Runtime.Serialization.Formatters.Soap;

#endregion 

namespace GARRETRA.EG.JalraLin {
	// Class definition
	public sealed partial class MainForm : Form {

		#region Methods, overridden and private
		private GARRETRA.EG.ProjectElements.StoredProcess PrepareToRunStoredProcess(GARRETRA.EG.ProjectElements.StoredProcess e, bool promptToReplace, bool promptForParameters) {
			if (null == e) {
				throw new ArgumentNullException("e");
			}

			string msg;

			// Stop if it's already running. 
			if (e.IsRunning) {
				msg = SR.GetString("Submitter.TaskAlreadyRunning");
				msg = string.Format(msg, e.Label);
				MessageBox.Show(msg, SR.GetString("SubmitterTitle"));
				return null;
			}


			// Get spawned outputs. If there are already results AND the
			// default behaviour is prompt, prompt to confirm re-running.
			IList<Element> outputs = project.GetStoredProcessChildren(e);
			DialogResult userResponse = DialogResult.Yes;
			// With ReplaceMode.Always, or when promptToReplace is false, the task reruns without
			// asking.
			if (outputs.Count > 0 && this.options.ReplaceResults != ReplaceMode.Always) {
				if (promptToReplace) {
					msg = SR.GetString("StoredProcessReRunPrompt");
					userResponse = EGMessageBox.Show(msg, appName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
					if (userResponse == DialogResult.No) {
						return null;
					}
				}
			}

			// Clear the element's error flag.
			if (e.HasError) {
				e.HasError = false;
			}

			// The stored process itself is returned; null from this method always means abort.
			return e;
		}

		/// <summary>
		/// Gets a task ready to run: stops when it is already running or when the user cancels the question
		/// about its existing results (asked only when promptToReplace), and clears its error flag. Returns the
		/// element to submit: a new copy (begun, for the caller to end) when the user keeps the results; null to abort.
		/// </summary>
		private SubmitableElement PrepareToRunElement(SubmitableElement se, bool promptToReplace, IWin32Window owner) {
			if (null == se) {
				throw new ArgumentNullException("se");
			}

			if (se.IsRunning) {
				MessageBox.Show(string.Format(SR.GetString("Submitter.TaskAlreadyRunning"), se.Label), SR.GetString("SubmitterTitle"));
				return null;
			}

			if (promptToReplace && !CanICloseNowCallback(se, owner ?? this)) {
				return null;
			}

			// UserWantsToReplaceResults is read only after CanICloseNowCallback has run, so the
			// answer given there decides whether a copy runs.
			if (promptToReplace && se.UserWantsToReplaceResults == SubmitableElement.eReplaceResults.No) {
				// Keep the results: a copy of the task under the project's unique name runs instead.
				SubmitableElement copy = (SubmitableElement)Activator.CreateInstance(se.GetType(), true);
				ElementState.Restore(copy, ElementState.Capture(se));
				// The copy gets its own ID so it never shares one with the task it was taken from;
				// the "N" format gives 32 hex digits without hyphens.
				copy.ID = Guid.NewGuid().ToString("N");
				copy.Label = project.GetUniqueName(se.Label);
				project.AddElement(copy);
				// Begun here, ended by the caller once the submit has finished.
				copy.BeginTask();
				se = copy;
			}

			if (se.HasError) {
				se.HasError = false;
			}
			return se;
		}

		/// <summary>
		/// Runs a task of the project.
		/// </summary>
		private void SubmitElement(SubmitableElement se) {
			SubmitRunnable(se, true);
		}

		/// <summary>
		/// Clears the output data panels of the content area and submits one runnable element of the
		/// project; a job that cannot be queued is reported to the user.
		/// </summary>
		private void SubmitRunnable(IRunnable runnable, bool promptForParameters) {
			// Output data panels are removed from every content panel before the job is queued.
			foreach (ContentPanel panel in MainForm.AllContentPanels) {
				panel.RemoveOutputDataPanels();
			}

			try {
				Submitter.Submit(new List<ProcessObject> { new ProcessObject(runnable, project) }, project, promptForParameters);
			}
			catch (JobException ex) {
				_logger.Error("SubmitRunnable() - The job could not be queued.", ex);
				App.ShowErrorMessage(this, SR.GetString("JobSubmitError") + Environment.NewLine + ex.Message);
			}
		}

		/// <summary>
		/// Runs a task, holding it while it gets ready and is submitted.
		/// </summary>
		private void RunSubmitableElement(SubmitableElement se, bool promptToReplace, IWin32Window owner) {
			// Hold the original task before anything else and release it in the outer finally, so
			// it is ended on every path, including when the preparation returns null or throws.
			se.BeginTask();
			try {
				SubmitableElement runner = PrepareToRunElement(se, promptToReplace, owner);
				if (runner != null) {
					try {
						SubmitElement(runner);
					}
					finally {
						// A runner that differs from se is the copy made in PrepareToRunElement,
						// which was begun there; it is ended here, before the outer finally ends
						// the original.
						if (!ReferenceEquals(runner, se)) {
							runner.EndTask();
						}
					}
				}
			}
			finally {
				se.EndTask();
			}
		}

		/// <summary>
		/// Runs an element: a shortcut runs what it points to, a stored process runs with its prompts, a
		/// task runs as itself; anything else is left alone. Errors are shown to the user.
		/// </summary>
		private void RunElement(Element el, bool promptToReplace) {
			// A shortcut is resolved first so that the casts below test the element it points to.
			ShortCutToElement shortcut = el as ShortCutToElement;
			if (shortcut != null) {
				el = shortcut.ReferenceElement;
			}

			GARRETRA.EG.ProjectElements.StoredProcess sp = el as GARRETRA.EG.ProjectElements.StoredProcess;
			SubmitableElement se = el as SubmitableElement;
			try {
				if (sp != null) {
					RunStoredProcessElement(sp, promptToReplace, true);
				}
				else if (se != null) {
					RunSubmitableElement(se, promptToReplace, null);
				}
			}
			catch (ArgumentException ex) when (sp != null) {
				_logger.Error("RunElement() - Error.", ex);
				App.ShowErrorMessage(this, resMessages.GetString("DamagedStoredProcess"));
			}
			catch (AddInException ex) {
				_logger.Error("RunElement() - Error.", ex);
				// No message is shown here for DisplayAndReportException; a server error names the
				// task's server when there is a task.
				if (ErrorType.DisplayAndReportException != ex.Type) {
					App.ShowErrorMessage(this, ErrorType.Server == ex.Type && se != null
						? string.Format(resMessages.GetString("ServerConnectionFailed"), se.Server) : ex.Message);
				}
			}
			catch (Exception ex) {
				_logger.Error("RunElement() - Error.", ex);
				App.ShowErrorMessage(this, UtilityFunctions.ExtractGARRETRAMessage(ex.Message));
			}
		}

		/// <summary>
		/// Runs a stored process once it is ready (not running, its results may be replaced); the project
		/// asks for the values of its prompts when promptForParameters is set.
		/// </summary>
		private void RunStoredProcessElement(GARRETRA.EG.ProjectElements.StoredProcess sp, bool promptToReplace, bool promptForParameters) {
			if (PrepareToRunStoredProcess(sp, promptToReplace, promptForParameters) != null) {
				SubmitRunnable(sp, promptForParameters);
			}
		}

		/// <summary>
		/// Connects to the server the task runs on unless it is connected; false when the user cancels the
		/// login, or (and the user is told) when the server is unknown or the connection fails.
		/// </summary>
		private bool CheckServerConnection(SubmitableElement se) {
			// The cast yields null for a name that does not resolve to a Server; that case falls
			// through to the connection-failed message below.
			Server server = new Broker().Root.Servers[se.Server] as Server;
			try {
				if (server != null) {
					if (!server.IsConnected) {
						server.GARRETRAWorkspace();
					}
					return true;
				}
			}
			catch (SDSException ex) when (ex.ErrorCode == eErrorCodes.USER_CANCELLED) {
				return false;
			}
			catch (SDSException ex) {
				_logger.Warn("CheckServerConnection() - The connection failed.", ex);
			}
			App.ShowErrorMessage(this, string.Format(resMessages.GetString("ServerConnectionFailed"), se.Server));
			return false;
		}

		/// <summary>
		/// Handles Send to Word invocation from UI.
		/// </summary>
		private void SendToWord(Element element) {
			// Posted to the message loop so the menu that raised it finishes first; exceptions
			// thrown in the posted call never reach this caller, so each Invoked method handles
			// its own.
			BeginInvoke(new SendToHandler(SendToWordInvoked), new object[] { element });
		}

		private void SendToWordInvoked(Element element) {
			// The cursor in effect now is put back in the finally, whatever the export throws.
			Cursor oldCursor = Cursor.Current;
			try {
				this.Cursor = Cursors.WaitCursor;
				element.SendToWord();
			}
			catch (ElementException ee) {
				EGMessageBox.Show(this, ee.Message, this.appName);
			}
			catch (FileNotFoundException) {
				EGMessageBox.Show(this, resMessages.GetString("ElementFileMissing"), this.appName);				
			}
			finally {
				this.Cursor = oldCursor;
			}
		}

		/// <summary>
		/// Handles Send to Excel invocation from UI.
		/// </summary>
		private void SendToExcel(Element element) {
			BeginInvoke(new SendToHandler(SendToExcelInvoked), new object[] { element });			
		}

		private void SendToExcelInvoked(Element element) {
			Cursor oldCursor = Cursor.Current;
			try {
				this.Cursor = Cursors.WaitCursor;
				element.SendToExcel();
			}
			catch (FileNotFoundException) {
				EGMessageBox.Show(this, resMessages.GetString("ElementFileMissing"), this.appName);				
			}
			catch (ElementException ee) {
				EGMessageBox.Show(this, ee.Message, this.appName);
			}
			finally {
				this.Cursor = oldCursor;
			}
		}

		/// <summary>
		/// Handles Send to JMP invocation from UI.
		/// </summary>
		private void SendToJmp(Element element) {
			BeginInvoke(new SendToHandler(SendToJmpInvoked), new object[] { element });			
		}

		private void SendToJmpInvoked(Element element) {
			Cursor oldCursor = Cursor.Current;
			try {
				this.Cursor = Cursors.WaitCursor;
				SendToJmpHelper.OpenDataInJmp(element);
			}
			catch (ElementException ee) {
				_logger.Error("Exception opening in JMP", ee);
				EGMessageBox.Show(this, string.Format(SR.GetString("SendToJmpError"), ee.Message), this.appName);
			}
			finally {
				this.Cursor = oldCursor;
			}
		}
		/// <summary>
		/// Handles Send to PowerPoint invocation from UI.
		/// </summary>
		private void SendToPowerPoint(Element element) {
			BeginInvoke(new SendToHandler(SendToPowerPointInvoked), new object[] { element });
		}

		private void SendToPowerPointInvoked(Element element) {
			Cursor oldCursor = Cursor.Current;
			try {
				this.Cursor = Cursors.WaitCursor;
				element.SendToPowerPoint();
			}
			catch (FileNotFoundException) {
				EGMessageBox.Show(this, resMessages.GetString("ElementFileMissing"), this.appName);
			}			
			catch (ElementException ee) {
				EGMessageBox.Show(this, ee.Message, this.appName);
			}
			finally {
				this.Cursor = oldCursor;
			}
		}

		/// <summary>
		/// Handles Send to System Viewer invocation from UI.
		/// </summary>
		private void SendToSystemViewer(Element element) {
			BeginInvoke(new SendToHandler(SendToSystemViewerInvoked), new object[] { element });
		}

		private void SendToSystemViewerInvoked(Element element) {
			Cursor oldCursor = Cursor.Current;
			try {
				this.Cursor = Cursors.WaitCursor;
				element.SendToSystemViewer();
			}
			catch (FileNotFoundException) {
				EGMessageBox.Show(this, resMessages.GetString("ElementFileMissing"), this.appName);
			}
			catch (System.ComponentModel.Win32Exception we) {
				// No program is registered to view the file (the error would otherwise be lost in BeginInvoke).
				EGMessageBox.Show(this, we.Message, this.appName);
			}
			catch (ElementException ee) {
				EGMessageBox.Show(this, ee.Message, this.appName);
			}
			finally {
				this.Cursor = oldCursor;
			}
		}

		/// <summary>
		/// Handles Send to mail recipient invocation from UI.
		/// </summary>
		private void SendToMail(Element element) {
			BeginInvoke(new SendToHandler(SendToMailInvoked), new object[] { element });
		}

		private void SendToMailInvoked(Element element) {
			try {
				ICanBeInputData ci = element as ICanBeInputData;
				IExportable datasource = element as IExportable;
				if (ci != null && datasource != null) {
					// Ask user for format through dialog
					using(SelectFormatDialog dlg = new SelectFormatDialog()) {
						string formats = FODFilters.GetDataSaveAsFilters(GARRETRAInstallation.LocalGarretraAvailable);
						dlg.Filter = formats;
						dlg.Icon = this.Icon;
						if (DialogResult.OK == dlg.ShowDialog(this)) {
							// Determine filepath
							string filepath = SharedEnvironment.ApplicationTempFolder;
							if (!filepath.EndsWith("\\")) filepath += "\\";
							if (dlg.SelectedExtension != ".db") {
								// Be sure not to clobber pre-existing files, but still attempt
								// to use the original name
								filepath += Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture);
								Directory.CreateDirectory(filepath);
							}

							string invalidCharReason;
							string dataName = ValidateFileName(datasource.DefaultFileName, 0, dlg.SelectedExtension, out invalidCharReason);
							filepath += "\\";
							filepath += dataName;
							filepath += dlg.SelectedExtension;

							// Need to capture the SpaceDelimited setting of the .txt option in the data model.
							// This is used by the default export methods on the data model and also by the
							// send to mail recipient code
							DataSourceManager dataSourceManager = ci.DataModel as DataSourceManager;
							if (null != dataSourceManager) {
								dataSourceManager.UseSpaceDelimiterOnTxtFileSaves = IsFilterSpaceDelimitedText(formats, dlg.SelectedFilterIndex);
							}

							// Lets the closed format dialog repaint before the wait cursor is
							// shown.
							Application.DoEvents();
							Cursor oldCursor = this.Cursor;
							this.Cursor = Cursors.WaitCursor;

							try {
								SaveAsPath path = new SaveAsPath(new FileInfo(filepath));
								ExportThreadManager exportManager = new ExportThreadManager(element.Label, datasource, path);
								exportManager.ExportInBackground();	
							}
							catch (InvalidOperationException ioEx) {
								EGMessageBox.Show(this, ioEx.Message, this.appName);
							}
							catch (Exception ex) {
								_logger.Error("SendToMailInvoked() - Error exporting element in send to mail recipient.", ex);
								string errorMessage = SR.GetString("FileSaveError") + " " + UtilityFunctions.ExtractGARRETRAMessage(ex.Message);
								App.ShowErrorMessage(errorMessage);
							}
							finally {
								this.Cursor = oldCursor;
							}

							StringCollection attachments = new StringCollection();
							attachments.Add(filepath);
							// One empty list serves as the to, cc and bcc lists.
							StringCollection emptyAddressList = new StringCollection();
							try {
								SendToEMail.Send(attachments, filepath, String.Empty, String.Empty, emptyAddressList, emptyAddressList, emptyAddressList, String.Empty, String.Empty, true);
							}
							catch (MapiException me) {
								EGMessageBox.Show(this, me.Message, this.appName);
							}
						}

						dlg.Owner = null;
						// Returns whether the user confirmed or cancelled the format dialog, so
						// the fallback below runs only for elements that are not both
						// ICanBeInputData and IExportable.
						return;
					}
				}

				// Fallback
				element.SendToMailRecipient();
			}
			catch (FileNotFoundException) {
				EGMessageBox.Show(this, resMessages.GetString("ElementFileMissing"), this.appName);
			}
			catch (NotSupportedException notSupport) {
				App.ShowErrorMessage(notSupport.Message);
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// Whether a project is currently open and loaded. Returns true if a project is
		/// currently loaded, false otherwise.
		/// </summary>
		private bool IsProjectLoaded {
			get {
				return project != null;
			}
		}

		/// <summary>
		/// The ControlWithFocus property deterimes which JalraLin control has focus.
		/// 
		/// (View vs. Content panel whichever one is closest to the top.)
		/// 
		/// Used for the listview toolbar buttons.
		/// </summary>
		private Control ControlWithFocus {
			get {
				// A dock manager's focused ContentViewPanel is replaced by its ElementView;
				// without a dock manager focus, the first content panel that contains focus
				// answers; null when none does.
				Control controlWithFocus = null;
				Control controlWithFocusFromDockManager = null;				
				if (null != dockingManager) {
					controlWithFocusFromDockManager = dockingManager.ControlWithFocus;
				}

				if (null != controlWithFocusFromDockManager) {
					if (controlWithFocusFromDockManager is ContentViewPanel) {
						controlWithFocus = ((ContentViewPanel)controlWithFocusFromDockManager).ElementView;
					}
					else {
						controlWithFocus = controlWithFocusFromDockManager;
					}
				} // Otherwise, iterate over all the panels (could be none or only log displayed)
				else {
					foreach (ContentPanel contentPanel in MainForm.AllContentPanels) {
						if (contentPanel.ContainsFocus) {
							controlWithFocus = contentPanel.ControlWithFocus;
							break;
						}
					}
				}
				return controlWithFocus;
			}
		}
		#endregion
		
		#region Backstage Broker Initialization and Logic

		/// <summary>
		/// Requires App.splash to be open; it is cleared afterwards, so this runs once.
		/// </summary>
		private void CloseSplashScreen() {
			_logger.Debug("MainForm.CloseSplashScreen() - Closing splash window.");
			App.splash.Close();
			App.splash.Dispose();
			App.splash = null;
		}

		/// <summary>
		/// Hook up the event handlers for the broker.
		/// </summary>
		private void InitializeBroker() {
			_logger.Debug("MainForm.InitializeBroker() - Creating CredentialManager.");
			// The prompt handlers are attached before the user table is loaded, so any prompt
			// during loading reaches this form.
			CredentialManager.Prompt += new PromptEventHandler(this.PromptForCredentials);
			CredentialManager.DataSetPrompt += new DataSetPromptEventHandler(this.PromptForDatasetCredentials);
			CredentialManager.DefaultPersistMode = this.options.CredentialPersistMode;
			CredentialManager.LoadUserTable();

			_logger.Debug("MainForm.InitializeBroker() - Creating SdsCredentialRouter.");

			// Initialize the TransferMode in options from the Broker
			SetBrokerTransferModeFromOptions();

			// The learning edition restricts the broker and does not watch metadata provider
			// changes.
			if (SharedEnvironment.LearningEditionMode) {
				Broker.RestrictMode = true;
			}
			else {
				MetadataHelper.Broker.MetadataConfiguration.ProviderChanging += new ProviderChangeDelegate(this.MetadataConfiguration_ProviderChanging);
				MetadataHelper.Broker.MetadataConfiguration.ProviderConnected += new ProviderConnectionDelegate(this.MetadataConfiguration_ProviderConnected);
			}

			if (SharedEnvironment.OnDemandMode) {
				Broker.CredentialsRequired += new CredentialsHandler(this.OnDemandCredentialsNeeded);
			}
			else {
				Broker.CredentialsRequired += new CredentialsHandler(this.OnServerCredentialsNeeded);
			}

			// A profile read error is reported but initialization continues.
			if (MetadataHelper.Broker.MetadataConfiguration.Status == eState.CONFIG_ERROR) {
				string caption = SR.GetString("AppName");
				string message = SR.GetString("ErrorReadingProfile");
				MetadataException exception = new MetadataException(eErrorCodes.CONFIG_ERROR, message);
				new ErrorMessageBox(caption, this, exception);
			}

			// Set up the event handlers we're interested in
			Broker.StateChanged += new EventHandler(this.Broker_StateChanged);
			Broker.AfterServerDisconnect += new EventHandler(this.Broker_AfterServerDisconnect);
			Broker.PropertyChanged += new EventHandler(this.Broker_PropertyChanged);
			Broker.BeforeServerDisconnect += new BrokerEventHandler(this.OnDisconnectFromServer);

			_logger.Debug("MainForm.InitializeBroker() - Creating DatasetCopy.");
			MetadataHelper.Broker.DatasetCopy = _datasetCopyProxy;
			_logger.Debug("MainForm.InitializeBroker() - Creating GARRETRAProductsHelper.");
			Broker.GARRETRAProducts = new GARRETRAProductsHelper();
			Broker.SoftwareComponent = "Enterprise Guide 4.3";
			// Takes the UI culture of the thread running this, and applies to every Server.
			Server.CultureInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;
		}

		private delegate void StatusUpdateDelegate(string message);
		internal delegate void ServerDelegate(GARRETRA.EG.SDS.Model.Server server);
		private delegate void SendToHandler(Element element);

		private void MarshaledStatusUpdate(string message) {
			// An empty message restores the status bar's default text.
			if (message.Length > 0) {
				m_StatusBar.MessageText = message;
			}
			else {
				m_StatusBar.MessageText = m_StatusBar.DefaultMessage;
			}
		}

		private void Broker_StateChanged(object sender, EventArgs e) {
			Server server = sender as Server;
			if (null != server) {
				// Set the status message
				if (server.IsPending) {
					// The broker may raise this off the UI thread, so the status update is
					// marshaled when needed.
					if (this.InvokeRequired) {
						this.BeginInvoke(new StatusUpdateDelegate(this.MarshaledStatusUpdate), new object[] { string.Format(SR.GetString("ConnectingToServer"), server.Name) });
					}
					else {
						MarshaledStatusUpdate(string.Format(SR.GetString("ConnectingToServer"), server.Name));
					}
				}
				else {
					if (this.InvokeRequired) {
						this.BeginInvoke(new StatusUpdateDelegate(this.MarshaledStatusUpdate), new object[] { string.Empty });
					}
					else {
						this.MarshaledStatusUpdate(string.Empty);
					}
				}

				if (server.IsConnected) {
		
					// Discover the Site Number if it is empty or the SKU is restricted.
					if (SharedEnvironment.SiteNumber == null ||
					    SharedEnvironment.SiteNumber.Length == 0 ||
						App.SkuType == App.eSkuType.Restricted) {
						GARRETRAProductsHelper.DiscoverSiteNumber(server);
					}

					if (App.SkuType == App.eSkuType.Restricted && !App.CheckSiteNumber()) {
						EGMessageBox.Show(SR.GetString("InvalidSiteNumber"), SR.GetString("InvalidSiteNumberTitle"));
						// Ends the process at once; nothing after this line, and no cleanup, runs
						// for an invalid site number.
						Process.GetCurrentProcess().Kill();
					}

					string connectionServer = string.Format(CultureInfo.CurrentUICulture, SR.GetString("InitializeServerLabelFormatted", CultureInfo.CurrentUICulture), new object[] { server.Name });

					if (this.options.InsertGARRETRACodeOnServerConnect) {
						JobManager.InitWorkspaceSession(server.Name);
					}

					if (!String.IsNullOrEmpty(server.SetinitWarning)) {
						string text = string.Format(SR.GetString("SetinitWarningMsg"), server.Name, server.SetinitWarning);
						string title = string.Format(SR.GetString("SetinitWarningTitle"), server.Name);
						using (LargeMessageForm msg = new LargeMessageForm()) {
							msg.Icon = this.Icon;
							msg.MessageBoxButtons = MessageBoxButtons.OK;
							msg.Message = text;
							msg.Text = title;
							msg.ShowDialog(this);
						}
					}
				}

				// Posted in every case, connected or not, so the connect and server selection
				// commands follow the new state.
				this.BeginInvoke(new ThreadStart(this.UpdateContextSensitiveConnectAndSelectServer));
			}
		}

		private void Broker_AfterServerDisconnect(object sender, EventArgs e) {
			this.BeginInvoke(new ThreadStart(this.UpdateContextSensitiveConnectAndSelectServer));
		}

		private void Broker_PropertyChanged(object sender, EventArgs ea) {
			PropertyEventArgs args = ea as PropertyEventArgs;
			if (args.Name.Equals("TransferMode")) {
				GARRETRA.EG.SDS.Model.File.eAccessMode transferMode;
				// Enum.Parse is case-sensitive here; a value it rejects is treated as CLEAR, and
				// any other parsed value leaves the option as it was.
				try {
					transferMode = (GARRETRA.EG.SDS.Model.File.eAccessMode)Enum.Parse(typeof(GARRETRA.EG.SDS.Model.File.eAccessMode), args.Value);
				}
				catch (System.ArgumentException) {
					transferMode = GARRETRA.EG.SDS.Model.File.eAccessMode.CLEAR;
				}
				// Switch Clear/Encrypted 
				if (transferMode == GARRETRA.EG.SDS.Model.File.eAccessMode.CLEAR) {
					options.TransferMode = FileTransferModes.Clear;
				}
				else if (transferMode == GARRETRA.EG.SDS.Model.File.eAccessMode.ENCRYPTED) {
					options.TransferMode = FileTransferModes.Encrypted;
				}
			}
		}

		#endregion

		#region Open sds object logic
		private OMData AddSDSOMDatasetToProject(DNADecoder dec) {
			OMData omdata = null;
			ContainerElement processFlow = GetDefaultProcessFlow();
			
			// Throws rather than returns when there is no process flow; a null return means no
			// server name was obtained for the dataset.
			if (null == processFlow) {
				throw new InvalidOperationException("Cannot add this element, no process flow exists");
			}

			// Get the server for this element.			
			string serverName = FileDialogHelper.GetOMDatasetServer((OMDataset)dec.CreateObject(), this);
			if (null != serverName) {
				omdata = this.project.AddOMData(dec, processFlow.ID, serverName, true);
			}
			return omdata;
		}

		private void AddSDSObjectToProject(DNADecoder dec) {
			
			if (null == dec) {
				string title = resMessages.GetString("Project.ErrorAddingItemTitle");
				string text = resMessages.GetString("Project.ErrorAddingSDSItem");
				EGMessageBox.Show(this, text, title, MessageBoxButtons.OK);
				return;
			}

			try {
				ContainerElement element = this.GetDefaultProcessFlow();
			// Determine the dataset type
			switch (dec.Type) {
				case DNADecoder.eTypes.GARRETRA_DS_CUBE:
				case DNADecoder.eTypes.GARRETRA_DS_ANALYTIC_CUBE:
					AddExistingCube(dec);
					break;

				case DNADecoder.eTypes.GARRETRA_DS_TDATA:
					// The open-importable-data option decides between copying the data into the
					// project and running the import.
					if ((options.OpenImportableData == OpenImportableDataAction.CopyIntoProject)) {
						AddExistingData(dec, true);
					} else {
						ImportFromFile(dec);
					}
					break;

				case DNADecoder.eTypes.GARRETRA_DA_SASDAT:
				case DNADecoder.eTypes.GARRETRA_DA_VIEWITEM:
					AddExistingData(dec, true);
					break;

				case DNADecoder.eTypes.GARRETRA_IE_STORED_PROCESS:
					GARRETRA.EG.SDS.Model.StoredProcess exec = dec.CreateObject() as GARRETRA.EG.SDS.Model.StoredProcess;
					AddExistingStoredProcess(exec);
					break;

				case DNADecoder.eTypes.GARRETRA_DS_INFOMAP:
					AddExistingInfoMap(dec, true);
					break;
				
				case DNADecoder.eTypes.GARRETRA_DF_FILE:
					OpenAs open = ExternalFileFilters.DetermineOpenAs(dec);
					if (IsAutomaticallyImportable(dec, open)) {
						if (options.OpenImportableData == OpenImportableDataAction.CopyIntoProject) {
							GARRETRA.EG.SDS.Model.File file = dec.CreateObject() as GARRETRA.EG.SDS.Model.File;

							// A DB file opens the sheet selector (several sheets may be chosen)
							// and opens each chosen sheet as a file.
							if (file.IsDB) {	
								using (SheetSelector selector = new SheetSelector(
									new DNADecoder(file.DNA))) {
									selector.Multiselect = true;
									if (selector.ShowDialog() == DialogResult.OK) {
										this.OpenElements(selector.DNADecoders, OpenAs.File);
									}
								}							
							}
							else {
								App.Util.AddExistingItem(dec, OpenAs.OpenAsData, true);
							}
						}
						else {
							ImportFromFile(dec);
						}
					}
					else {
						App.Util.AddExistingItem(dec, OpenAs.File, true);
					}

					break;

				case DNADecoder.eTypes.GARRETRA_DS_IMAGE:
				case DNADecoder.eTypes.GARRETRA_DS_IMAGE_COMPRESSED:
					App.Util.AddExistingItem(dec, OpenAs.Frame, true);
					break;

				case DNADecoder.eTypes.GARRETRA_DF_XML:
					// Needs a special case to open the XML Report
					OpenWRSReport(dec);
					break;
				case DNADecoder.eTypes.GARRETRA_DS_OMDATASET:
					AddSDSOMDatasetToProject(dec);
					break;

				default:
					// Debugging assist
					if (Debugger.IsAttached) {
						string complaint = String.Format("needs to add support for {0} to AddSDSObjectToProject", dec.Type);
						System.Windows.Forms.MessageBox.Show(complaint, "Tell Jane Doe that he ");
					}
					break;
				} // eons switch
			}
			catch (GARRETRA.EG.SDS.SDSException sdsEx) {
				_logger.Error("AddSdsObjectToProject() - SDS Error", sdsEx);
				string message = resMessages.GetString("Project.ErrorAddingSDSItem");
				string sdsErrorMessage = "";
				// The resource lookup is guarded so a missing entry still shows the generic
				// message; the looked-up detail is appended only for NO_GARRETRA_WORKSPACE.
				try {
					// Don't crash - in release build, the above will fail.
					// We aren't handling eSDS errors in the SDS.ResString, so the below
					// returns Message "The specified object already exists". Clean up.
					string error = string.Format("SDS.{0}", sdsEx.ErrorCode);
					sdsErrorMessage = resMessages.GetString(error);
					if (sdsEx.ErrorCode == GARRETRA.EG.SDS.eErrorCodes.NO_GARRETRA_WORKSPACE) {
						sdsErrorMessage = string.Format("{0}\n{1}", sdsErrorMessage, resMessages.GetString("GARRETRA.NoWorkspace"));
						message = message + "\r\n" + sdsErrorMessage;
					}
				}
				catch {}
				
				App.ShowErrorMessage(message);
			}
			catch (Exception ex) {
				_logger.Error("AddSdsObjectToProject() - Error", ex);
				string errorMessage = resMessages.GetString("Project.ErrorAddingSDSItem") + " " + UtilityFunctions.ExtractGARRETRAMessage(ex.Message);
				App.ShowErrorMessage(errorMessage);
			}
		}

		/// <summary>
		/// Adds a web report studio report (an XML report file) to the default process flow and opens it.
		/// </summary>
		private void OpenWRSReport(DNADecoder d)
		{
			// Nothing is added, and nothing is shown, when there is no default process flow.
			ContainerElement flow = GetDefaultProcessFlow();
			if (flow != null)
			{
				ReportBuilderElement report = new ReportBuilderElement(d, flow.ID);
				project.AddElement(report);
				OpenElementView(report);
			}
		}

		private void OnSDSViewItemOpen(object sender, ViewEventArgs args) {
			// Grab provided DNADecoder, if present
			DNADecoder dec = new DNADecoder(args.SDSObject.DNA);
			AddSDSObjectToProject(dec);
		}
		
		#endregion
		
		#region check and warn

		/// <summary>
		/// Returns true after warning, when the caller should stop; only files on a known server
		/// with an MVS file system are refused.
		/// </summary>
		private bool CheckAndWarnAboutClassicMVSData(DNADecoder dec) {

			if (dec.Type == DNADecoder.eTypes.GARRETRA_DF_FILE) {

				string serverName = dec.GetProperty(DNADecoder.eProperties.SERVER);

				if ((new Broker()).Root.Servers.Contains(serverName)) {

					Server server  = (new Broker()).Root.Servers.GetByName(serverName) as Server;

					if (server.FileSystem == Server.eFileSystem.MVS) {
						string caption = SR.GetString("UnableToOpenData.title");
						string words = SR.GetString("UnableToOpenData.msg");
						EGMessageBox.Show(words,caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return true;
					}
				}
			}
			return false;
		}
		#endregion

		#region The Context Menu
		private void OnAddToProject(object sender, EventArgs e) {
			ToolStripItem clicked = (sender as ToolStripItem);
			if (clicked != null) {
				// The Tag holds the tree view that raised the context menu, set in
				// OnSDSViewContextMenuInvoked.
				GARRETRA.EG.SDS.Views.TreeView tv = clicked.Tag as GARRETRA.EG.SDS.Views.TreeView;
				if (tv != null) {
					foreach (ViewItem item in tv.SelectedItems) {
						// Only leaf items are added; containers in the selection are skipped.
						if (item.SDSObject.NodeType == Base.eNodeType.LEAF) {
							DNADecoder dec = new DNADecoder(item.SDSObject.DNA);
							this.AddSDSObjectToProject(dec);
						}
					}			
				}
			}

		}

		/// <summary>
		/// Invoke, not BeginInvoke: args.Cancel must be set on the UI thread before this handler
		/// returns, because the broker reads it after the event.
		/// </summary>
		private void OnDisconnectFromServer(object sender, System.ComponentModel.CancelEventArgs args) {
			this.Invoke(new BrokerEventHandler(this.MarshaledOnDisconnectFromServer), new object[] { sender, args });
		}

		private void MarshaledOnDisconnectFromServer(object sender, System.ComponentModel.CancelEventArgs args) {
			
			// If it's a workspace server, close existing views.
			if (sender is Server) {
				DialogResult result = EGMessageBox.Show(this, SR.GetString("DisconnectFromServerTempDataQuestion"), SR.GetString("Disconnect?"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

				if (result == DialogResult.Yes) {
					args.Cancel = false;
					
					Server server = sender as Server;
					
					// Get the list of open views. 
					// Because Close() removes it from m_Views, you can't walk m_Views, so copy it first
					List<ContentViewPanel> viewsCopy = GetAllOpenElementViews();
					// Also append the views cache in case of 11-th hour drag/drops off the DM.
					foreach (ContentViewPanel viewPanel in m_CachedViewPanels) {
						if (DoesElementHaveOpenData(viewPanel.Element) && !viewsCopy.Contains(viewPanel)) {
							viewsCopy.Add(viewPanel);
						}
					}
					
					// Remove the dataview & close any open results from that server
					foreach (ContentViewPanel viewPanel in viewsCopy) {
						if(viewPanel.Element != null) {
							// Each element type keeps its server name in a different member; a
							// view closes only when that name equals the server being
							// disconnected.
							switch (viewPanel.Element.Type) {
								case ElementType.Data:
									Data data = viewPanel.Element as Data;
									if (data != null && data.Server == server.Name) {
										viewPanel.Close();
									}
									break;
								case ElementType.ExternalFile:
									ExternalFile extData = viewPanel.Element as ExternalFile;
									if (extData != null && extData.HostLocation == server.Name) {
										viewPanel.Close();
									}
									break;
								case ElementType.ShortCutToElement:
									ShortCutToData shortcut = viewPanel.Element as ShortCutToData;
									if (shortcut != null && shortcut.Server == server.Name) {
										viewPanel.Close();
									}
									break;
								default:
									break;
							}
						}
					}

					// Bug 115827 - Cancel jobs when you disconnect.
					foreach (Job job in JobManager.ActiveJobs) {
						WorkspaceJob workspaceJob = job as WorkspaceJob;
						if (null != workspaceJob && workspaceJob.ServerName == server.Name) {
							job.BeginCancel();
						}
					}
				}
				else {
					// Answering No vetoes the disconnect.
					args.Cancel = true;
					return;
				}

			}
				// Or olap server disconnect, close existing cube views
			else if (sender is OlapServerBase) {
				args.Cancel = false;
				List<ContentViewPanel> viewsCopy = GetAllOlapViews();
				OlapServerBase server = sender as OlapServerBase;

				foreach (ContentViewPanel viewPanel in viewsCopy) {
					Cube cube = viewPanel.Element as Cube;
					if (cube != null && cube.Decoder.GetProperty(DNADecoder.eProperties.HOST) == server.Name) {
						viewPanel.Close();
					}
				}
			}
		}

		private void OnSDSViewContextMenuInvoked(object sender, ViewEventArgs args) {

			// Add a Add to Project item to the results of the view
			ContextMenuStrip cms = args.ContextMenuStrip;

			// Paranoia pays off
			GARRETRA.EG.SDS.Views.TreeView tv = sender as GARRETRA.EG.SDS.Views.TreeView;
			if (tv != null) {
				foreach (ViewItem item in tv.SelectedItems) {
					// If any selected item is not a leaf, the Add to Project item is not offered
					// at all.
					if (item.SDSObject.NodeType != Base.eNodeType.LEAF) {
						return;
					}
				}

				ToolStripMenuItem add = new ToolStripMenuItem(SR.GetString("AddToProject"));
				add.Click += new EventHandler(this.OnAddToProject);
				add.Tag = sender;
				// Inserted at index 0 so it is the first item of the menu.
				cms.Items.Insert(0, add);
			}
		}
		#endregion
	}
}
