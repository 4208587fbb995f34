/*
 * Part of the main form that turns project elements into exports, views and runs. ExportElement
 * checks the element, asks for a target through GetSaveAsPath, and then hands the work to an
 * ExportThread on a new thread while a PleaseWait window is shown. Results open either in built-in
 * views or in an external program, depending on the viewer options and a size threshold. A
 * WinForms timer drives periodic recovery saves, and the _inProjectRecovery flag stops ticks from
 * overlapping. The File menu handlers route to open, new, save and close routines, including an
 * ODBC import that copies a table into the WORK library of the default server.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using GARRETRA.EnhancedEditor;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.DataAccess.OpenDialogs;
using GARRETRA.EG.Options;
using GARRETRA.EG.ProjectElementViews;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.EG.ProjectElements.Services;
using GARRETRA.EG.SDS;
using GARRETRA.EG.SDS.Model;
using StoredProcess = GARRETRA.EG.ProjectElements.StoredProcess;
using GARRETRA.EG.SDS.Model.Proxies;
using File = System.IO.File;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.Utilities;
using GARRETRA.Shared;
using GARRETRA.Shared.AddIns;
using GARRETRA.Shared.FileSelectionDialogs;
using GARRETRA.Shared.FileSelectionDialogs.Filespaces;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.Shared.MSOffice;
using GARRETRA.SharedUI;

namespace GARRETRA.EG.JalraLin
{

	/// <summary>
	/// The main form for GARRETRA Enterprise Guide
	/// </summary>
	public sealed partial class MainForm : Form
	{
		// start export of element on a new BG thread 

		private void ExportElement(Element e)
		{
			// Only IExportable elements can be exported; any other element throws here, before any
			// dialog is shown.
			IExportable exportable = e as IExportable;
			if (exportable == null)
				throw new ArgumentNullException("Element doesn't implement IExportable");

			string defaultFileName = exportable.DefaultFileName;
			if (options.ProjectNameInSaveAs)
			{
				// With ProjectNameInSaveAs on, the project label is put in front of the name:
				// project "Sales" and default "Result.xlsx" give "Sales- Result.xlsx".
				defaultFileName = String.Format("{0}- {1}", project.Label, defaultFileName);
			}
			
			// Call ProtectAccessor() to verify that we're not overwriting an
			// input data file...
			ICanBeInputData i = e as ICanBeInputData;
			// Kept as a flag because it is passed to GetSaveAsPath after the branches below.
			bool i_notNull = (i != null);
			// Input-capable elements other than SQL query response rows must pass ProtectAccessor
			// first, and a false result ends the export without a message. Logs and code take the
			// ExportAllCodeForm route instead.
			if (i_notNull && e.Type != ElementType.SQLQueryResponseRows)
			{		
				if (i is ICanBeInputData && !i.ProtectAccessor())
					return;
			}
			else if (e.Type == ElementType.Log || e.Type == ElementType.Code)
			{
				bool doSendTo = true;

				// A log or code element that is not itself submitable falls back to its parent's
				// submitable element, and Send To is turned off in the dialog.
				SubmitableElement se = e as SubmitableElement;
				if (se == null)
				{
					se = e.GetParent() as SubmitableElement;
					doSendTo = false;
				}

				if (se != null)
				{
					using (ExportAllCodeForm dlg = new ExportAllCodeForm(project, se, defaultFileName, doSendTo, settings.InitialExportAllCodeFolderDna))
					{
						dlg.Icon = this.Icon;

						if (DialogResult.OK == dlg.ShowDialog())
						{
							// The chosen folder is remembered only when the dialog returns OK.
							settings.InitialExportAllCodeFolderDna = dlg.ExportedFolderDnaString;
						}
					}
					// Returns whether or not the dialog was accepted. A log or code element with
					// no submitable owner skips this block and goes on to the normal save dialog.
					return;
				}
			}
			else if (e.Type == ElementType.ODSResult)
			{
				ODSResult oDSResult = (ODSResult)e; 
				try
				{
					// Reports this check refuses raise NotSupportedException; its message is shown
					// and the export stops.
					oDSResult.VerifyThisIsNotPre913ServicePack4GarretraReport();
				}
				catch (NotSupportedException nse)
				{
					App.ShowErrorMessage(nse.Message);
					return;
				}
			}

			string filters = GetSaveAsFilters(e);
			int selectedType;
            FODType type = FODType.Unknown;
            string[] saveDisplayNames;
            OpenAs[] ignoreOpenAs;

            // Fills the open-as names and the choices to leave out, so that the save dialog
            // matches this element.
            GetSaveAsOpenAsInfo(e, out saveDisplayNames, out ignoreOpenAs);

            // Exact type match, so subclasses of CodeTask are not treated as stored process
            // exports.
            bool isStoredProcessExport = e.GetType() == typeof(CodeTask);

            // type is passed by ref, and selectedType returns the filter index the user picked,
            // which is used for the space-delimited choice below. A null path ends the export with
            // nothing done.
            SaveAsPath path = GetSaveAsPath(filters, defaultFileName, e.ParentedLabel, true, i_notNull, false, isStoredProcessExport, false, ref type, out selectedType, saveDisplayNames, ignoreOpenAs);
			if (path != null)
			{
				try
				{
					if (i != null)
					{
						if (path.SDSParent != null)
						{
							GARRETRA.EG.SDS.Model.Server server = path.Server;
							// On a server whose file system is MVS, a target that resolved to a
							// file (fileInfo set) is refused.
							if ((server != null) && (server.FileSystem == GARRETRA.EG.SDS.Model.Server.eFileSystem.MVS))
							{
								if (path.fileInfo != null)
								{
									string msg = SR.GetString("MVS Files Error");
									App.ShowErrorMessage(this, msg);
									return;
								}
							}
						}

						// Data set targets that are not on a server need a local installation. The
						// name without its extension must also pass IsValidGARRETRAName with a
						// limit of 255.
						if (path.FileName.EndsWith(".garretra7bdat") || (path.FileName.EndsWith(".sd2")))
						{
							if (path.SDSParent == null && !GARRETRAInstallation.LocalGarretraAvailable)
							{
								string msg = resMessages.GetString("LocalGarretraRequired");
								App.ShowErrorMessage(this, msg);
								return;
							}
							if (!UtilityFunctions.IsValidGARRETRAName(path.FileNameNoExtension, 255))
							{
								string msg = resMessages.GetString("InvalidDatasetFileName");
								App.ShowErrorMessage(this, msg);
								return;
							}
						}						
						
						// Store "space-delimited" option selection for subsequent
						// export to/s txt file(s).
						DataSourceManager dsm = (DataSourceManager)i.DataModel;
						// The cast expects the element's DataModel to be a DataSourceManager; any
						// other type throws InvalidCastException, which the general handler below
						// reports as a save error.
						dsm.UseSpaceDelimiterOnTxtFileSaves = IsFilterSpaceDelimitedText(filters, selectedType);
						
                    }

					// The finally block restores this cursor as soon as the thread has started,
					// not when the export ends.
					Cursor oldCursor = Cursor.Current;
					Cursor.Current = Cursors.WaitCursor;

					// put something in the status bar first
					string msgText = String.Format(CultureInfo.CurrentUICulture, SR.GetString("ExportElementFormatted", CultureInfo.CurrentUICulture), e.Label);
					m_StatusBar.MessageText = msgText;
					// DoEvents lets the status bar repaint before the wait window appears.
					Application.DoEvents();

					// ShowDelay 0 shows the window at once, and no cancel button is offered. The
					// window object is handed to ExportThread together with the form and the path.
					PleaseWait wait = new PleaseWait();
					wait.ShowDelay = 0;
					wait.ShowCancelButton = false;
					wait.MessageText = msgText;

					try
					{
                        wait.Show(this);

						// start the export on a new thread
						ExportThread export = new ExportThread(this, exportable, path, wait);
						ThreadStart starter = new ThreadStart(export.StartExport);
						Thread thread = new Thread(starter);
						// Only the setup runs inside this try. Exceptions thrown by the export
						// itself on the new thread do not reach these handlers.
						thread.Start();
					}
					catch (DataExportWarningException ex)
					{
						EGMessageBox.Show(this, ex.Message, appName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						_logger.Warn("Target server busy", ex);
					}
					catch (ElementException ex)
					{
						if (ElementExceptionType.LocalGarretraRequired == ex.Type)
						{
							string msg = resMessages.GetString("LocalGarretraRequired");
							App.ShowErrorMessage(this, msg);
							return;
						}

						// Other element exceptions go to the outer handler, which shows their
						// message unless the type is CanceledConversion.
						throw;
					}
					finally
					{
						Cursor.Current = oldCursor;
					}
				}
				catch (ElementException ex)
				{
					// CanceledConversion is passed on to the caller of ExportElement instead of
					// being shown.
					if (ElementExceptionType.CanceledConversion == ex.Type)
						throw;

					if (ElementExceptionType.LocalGarretraRequired == ex.Type)
					{
						string msg = resMessages.GetString("LocalGarretraRequired");
						App.ShowErrorMessage(this, msg);
						return;
					}

					EGMessageBox.Show(this, ex.Message, appName);
				}
				catch (InvalidOperationException ex)
				{
					EGMessageBox.Show(this, ex.Message, appName);
				}
				catch (Exception ex)
				{
					_logger.Error("ExportElement() - Error saving element", ex);
					string msg = SR.GetString("FileSaveError")
						+ "\r\n" + UtilityFunctions.ExtractGARRETRAMessage(ex.Message);
					App.ShowErrorMessage(msg);
				}
			}
		}

		private void OpenElementWithSystemViewer(IOpenWith iOpenWith)
		{
			// A null argument does nothing. A missing file, or a Win32 error such as no program
			// being registered for the file, is shown to the user; other exceptions propagate.
			if (iOpenWith != null)
			{
				try
				{
					iOpenWith.OpenWithSystemViewer();
				}
				catch (FileNotFoundException fnfe)
				{
					App.ShowErrorMessage(this, fnfe.Message);
				}
				catch (Win32Exception we)
				{
					// No program is registered to view the file.
					App.ShowErrorMessage(this, we.Message);
				}
			}
		}

		internal void ShowFileExistsInProjectDialog()
		{
			EGMessageBox.Show(this, SR.GetString("FileAlreadyInProject"), appName, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

        #region Project File Recovery Methods

        public void EnableProjectRecovery()
        {
            // Nothing happens while recovery is off in the options.
            if (options.ProjectRecoveryEnabled == true)
            {
                if (projectRecoveryTimer == null)
                {
                    projectRecoveryTimer = new System.Windows.Forms.Timer();
                    projectRecoveryTimer.Tick += new EventHandler(projectRecoveryTimer_Tick);
                    // The option is in minutes and the timer works in milliseconds, so 5 gives
                    // 300000. The interval is set only when the timer is first created; later
                    // calls just re-enable it.
                    projectRecoveryTimer.Interval = options.ProjectRecoveryInterval * 60000;
                }
                projectRecoveryTimer.Enabled = true;
                projectRecoveryTimer.Start();
            }
        }

        public void DisableProjectRecovery()
        {
            if (projectRecoveryTimer != null)
            {
                // The timer is disabled, and the recovery info matched to the project's decoder is
                // deleted, only when a recovery manager exists.
                if (m_ProjectRecoveryManager != null)
                {
                    projectRecoveryTimer.Enabled = false;
                    String projectDecoderName = (project.Decoder != null) ? project.Decoder.Name : null;
                    String projectPath = (project.Decoder != null) ? project.Path : null;
                    String projectExtension = project.DefaultExtension;

                    EGProjectRecoveryInfo matchInfo = m_ProjectRecoveryManager.InfoForProject(project.Decoder, false);
                    m_ProjectRecoveryManager.DeleteInfo(matchInfo);

                }
            }
        }

        internal void SaveForProjectRecovery(bool applicationExiting)
        {
            if (project != null)
            {
                if (options.ProjectRecoveryEnabled == false)
                {
                    _logger.Info("ProjectRecovery: exiting SaveForProjectRecovery - project recovery not enabled");
                    return;
                }

                IList<Element> elements = project.GetElementList();
                // A project with no elements, or with a single element that is a PFD, is skipped.
                if (elements.Count == 0 || (elements.Count == 1 && elements[0] is PFD))
                {
                    if (elements.Count == 0)
                        _logger.Info("ProjectRecovery: exiting SaveForProjectRecovery - elements is empty");
                    else
                        _logger.Info("ProjectRecovery: exiting SaveForProjectRecovery - only one element which is a PFD");
                    return;
                }

                if (applicationExiting)
                {
                    // When the application is exiting, the user is told about the save before it
                    // begins.
                    HandleMessageDialog(this, new MessageBoxTextEventArgs(SR.GetString("ProjectRecovery_AttemptingSave"), MessageBoxIcon.Warning));
                }

                // The exiting flag goes to both InfoForProject and the project's own save, along
                // with the option for updating linked items.
                EGProjectRecoveryInfo saveInfo = m_ProjectRecoveryManager.InfoForProject(project.Decoder, applicationExiting);                
                project.SaveForProjectRecovery(saveInfo, applicationExiting, options.ProjectRecoveryUpdateLinked);

                _logger.Info("ProjectRecovery: leaving GARRETRA.EG.JalraLin.MainForm.SaveForProjectRecovery");
            }
            else
            {
                _logger.Info("ProjectRecovery: exiting SaveForProjectRecovery - project is null");
            }
        }

        private void projectRecoveryTimer_Tick(object sender, EventArgs e)
        {
            // A WinForms timer ticks on the UI thread, so a second tick can arrive only while a
            // save is pumping messages; the flag skips that tick, and finally clears it even if
            // the save throws.
            if (_inProjectRecovery == false)
            {
                _inProjectRecovery = true;
                try
                {
                    _logger.Info("ProjectRecovery: Autosave timer ticked. Saving.");
                    SaveForProjectRecovery(false);
                    _logger.Info("ProjectRecovery: Autosave processing complete.");
                }
                finally
                {
                    _inProjectRecovery = false;
                }
            }
            else
            {
                _logger.Info("ProjectRecovery: Autosave already in progress. Skipping this tick.");
            }
        }
        #endregion Project File Recovery Methods     

        private ISendToCommands ActiveSendToCommands
        {
            get
            {
                // Only the focused control itself is checked; its parents are not searched, and
                // null is returned when it lacks the interface. The five getters below follow the
                // same pattern.
                ISendToCommands sendToCommands = null;
                Control control = ControlWithFocus;
                if (control != null)
                {
                    // first try..the focused control can implement ISendToCommands
                    sendToCommands = control as ISendToCommands;
                    if (sendToCommands != null)
                        return sendToCommands;
                }
                return null;
            }
        }

        private IMDDBCommands ActiveMDDBCommands
        {
            get
            {
                IMDDBCommands mddbCommands = null;
				
				Control control = ControlWithFocus;
				if (control != null)
				{
					// first try..the focused control can implement IMDDBCommands
					mddbCommands = control as IMDDBCommands;
					if (mddbCommands != null)
						return mddbCommands;
				}
                return null;
            }
        }

        // MainForm will look for IDataCommands implementations for Data menu functions
        private IDataCommands ActiveDataCommands
        {
            get
            {
                IDataCommands dataCommands = null;
                Control control = ControlWithFocus;
                if (control != null)
                {
                    // first try..the focused control can implement IDataCommands
                    dataCommands = control as IDataCommands;
                    if (dataCommands != null)
                        return dataCommands;
                }
                return null;
            }
        }

        // MainForm will look for ICodeCommands implementations for Code menu functions
        private ICodeCommands ActiveCodeCommands
        {
            get
            {
                ICodeCommands codeCommands = null;
                Control control = ControlWithFocus;
                if (control != null)
                {
                    // first try..the focused control can implement ICodeCommands
                    codeCommands = control as ICodeCommands;
                    if (codeCommands != null)
                        return codeCommands;
                }
                return null;
            }
        }

        // MainForm will look for IEditCommands implementations for EditUndo/EditRedo menu functions
        private IEditCommands ActiveEditCommands
        {
            get
            {
                IEditCommands editCommands = null;
                Control control = ControlWithFocus;
                if (control != null)
                {
                    // first try..the focused control can implement IEditCommands
                    editCommands = control as IEditCommands;
                    if (editCommands != null)
                        return editCommands;
                }
                return null;
            }
        }

        // MainForm will look for IPrintCommands implementations for Print menu functions
        private IPrintCommands ActivePrintCommands
        {
            get
            {
                IPrintCommands printCommands = null;
                Control control = ControlWithFocus;
                if (control != null)
                {
                    // first try..the focused control can implement IPrintCommands
                    printCommands = control as IPrintCommands;
                    if (printCommands != null)
                        return printCommands;
                }
                return null;
            }
        }

		private void OnModifyResults(object sender, EventArgs e)
		{
			// Senders that are not tool strip items are ignored. The cast expects the item's tool
			// strip to sit directly on a ContentViewPanel and throws otherwise.
			ToolStripItem item = sender as ToolStripItem;
			if (item != null)
			{
				ToolStrip tstrip = item.Owner;
				ContentViewPanel cvp = (ContentViewPanel)tstrip.Parent;
				Element element = cvp.BaseElement;
				ModifyElement(element);
			}
		}

		private void ModifyElement(Element element)
		{
			CaptureActiveTabBeforeRefresh(element);
			
            // Tasks and stored process code get their dialog first. When ShowDialogForElement
            // returns false, an EG task opens its task view, a code task its element view, and any
            // other element is run. Stored processes go to the wizard, and other types do nothing.
            if (element.Type == ElementType.Task ||
				element.Type == ElementType.StoredProcessCode)
            {
                if (!ShowDialogForElement(element))
                {
                    // In case it's an EGTask that is not modifiable, just open the task instead.
                    if (element is EGTask)
                    {
                        OpenTaskView(element); 
                    }
                    else if (element is CodeTask)
                    {
                        OpenElementView(element);
                    }
                    else
                    {
                        RunElement(element, true);
                    }
                }
            }
            else if (element.Type == ElementType.StoredProcess)
            {
                InvokeStoredProcessWizard((StoredProcess)element, string.Empty, null,null, null);
            }
        }

        private void OnRefreshResults(object sender, EventArgs e)
        {
            ToolStripItem item = sender as ToolStripItem;
            if (item != null)
            {
                ToolStrip tstrip = item.Owner;
                ContentViewPanel cvp = (ContentViewPanel)tstrip.Parent;
                Element element = cvp.BaseElement;
                RefreshElement(element, false);
            }
        }

        private void RefreshElement(Element element, bool promptToReplace)
        {
			CaptureActiveTabBeforeRefresh(element);

            // EG tasks reopen their view with the dialog off, so they run straight away. Export
            // tasks always run without the replace prompt, and other tasks follow promptToReplace.
            if (element.Type == ElementType.Task)
            {
                if (element is EGTask)
                { 
                    OpenTaskView(element, promptToReplace, false); 
                }
                else if (element is ExportTask)
                {
                    RunElement(element, false);
                }
                else
                {
                    RunElement(element, promptToReplace);
                }
            }
			// Have to call RunStoredProcessElement to run or it won't do any path or global code check.
			else if (element.Type == ElementType.StoredProcess)
			{
				RunStoredProcessElement((StoredProcess)element, false, true);
			}
            else if ((element.Type == ElementType.SQLQuery) ||
                        (element.Type == ElementType.iMapResponseRows))
			{
				// SQL queries and iMap response rows always run with true passed for the replace
				// prompt.
				RunElement(element, true);
			}
        }
       
		private ShowResult OpenTaskView(Element e)
		{
			// The one-argument form prompts before replacing results and shows the task dialog.
			return OpenTaskView(e, true, true);
		}
        private ShowResult OpenTaskView(Element e, bool promptToReplace, bool showDialog)
        {
			CaptureActiveTabBeforeRefresh(e);
			
            ShowResult result = ShowResult.Canceled;
            EGTask egTask = e as EGTask;
            if (egTask != null)
			{
                SubmitableElement consumerElement = null;
                // TemplateName is static state holding the task's template during the run. It is
                // cleared both on the normal path and in finally.
                TaskTemplateUtilities.TemplateName = egTask.TemplateFileName;
                bool setTask = false;
                try
                {
                    egTask.BeginTask();
                    // setTask becomes true only after BeginTask returns, so finally calls EndTask
                    // only for a task that began.
                    setTask = true;

                    egTask.CanICloseNowCallback = CanICloseNowCallback;
				
				    if (showDialog)
				    {
					    result = egTask.Show(this);
                    }
				    else
					    result = ShowResult.Run;

				    // Every outcome except Canceled clears the error flag before the task is run
				    // or its results are replaced.
				    if (result != ShowResult.Canceled) {
                        egTask.HasError = false;
                    }
				
				    if (result == ShowResult.Run)
				    {
					    // The user clicked Run
					    consumerElement = PrepareToRunElement(egTask, promptToReplace, null);
					    if (consumerElement != null)
					    {
						    SubmitElement(consumerElement);
						    if (consumerElement != egTask)
							    consumerElement.EndTask();
					    }
				    }
				    else if (result == ShowResult.CloseAndRemove)
				    {
					    // The user wants to replace the results
					    consumerElement = PrepareToRunElement(egTask, true, null);
					    // CloseAndRemove prepares with replacement forced on but does not submit.
					    if (consumerElement != null && consumerElement != egTask)
						    consumerElement.EndTask();
				    }
				    else
				    {
					    // CANCEL
					    egTask.RollBack(project);
					    // On cancel, the task is rolled back against the project and its view is
					    // refreshed.
					    egTask.OnUpdateView(EventArgs.Empty);
				    }

                    TaskTemplateUtilities.TemplateName = string.Empty;
                }
                catch (ElementException ex)
				{
					// A dialog the user cancelled raises UserCanceledDialog, which is not
					// reported.
					if (ElementExceptionType.UserCanceledDialog != ex.Type)
					{
						App.ShowErrorMessage(ex.Message);
					}
				}
				catch (SDSException ex)
				{
					App.ShowErrorMessage(ex.Message);
				}
				catch (AddInException ex)
				{
					App.ShowErrorMessage(ex.Message);
				}
				finally
				{
                    if (setTask == true) {
                        egTask.EndTask();
                    }
                    TaskTemplateUtilities.TemplateName = string.Empty;
                }
			}
            // Stays Canceled when the element is not an EGTask, or when an exception came before
            // the dialog returned.
            return result;
        }

		// helper functions for creating views of various results
		private ElementView CreateHtmlElementView(Element element)
		{
			ElementView ev = null;
			bool canShow = true;

			// Any HTML viewer option other than System or Unspecified goes straight to the
			// external viewer; otherwise a result over the size threshold also goes there. Null is
			// returned whenever the external route is taken.
			if (options.HtmlViewer != ViewerType.System && options.HtmlViewer != ViewerType.Unspecified) {
				canShow = false;
			}
			if (canShow) {
				canShow = CanDisplayInProcess(element);
			}
			if (canShow) {
				ev = new BrowserView(element);
			}
			else {
				CreateExternalViewer(options.HtmlViewer, options.HtmlPreferredViewerPath, element);
			}
			return ev;
		}

		private ElementView CreateReportElementView(Element element)
		{
			ElementView ev = null;

			// Any failure while building the view is logged and shown, and null is returned.
			try
			{
				// We ignore the preset ViewerType and just try to load the Native View
				ev = new GarretraReportView(element);
				
			}
			catch (Exception ex)
			{
				// The report cannot be shown: say why
				_logger.Error("CreateReportElementView() - Error creating the report view", ex);
				App.ShowErrorMessage(this, ex.Message);
			}



			return ev;
		}

		private ElementView CreateRtfElementView(Element element)
		{
			ElementView ev = null;
			// With the System or Unspecified option, an Office document view is used when
			// OfficeEnvironment.Word is available with a known version. Otherwise the user is
			// warned and a plain RTF view is used.
			if (options.RtfViewer == ViewerType.System || options.RtfViewer == ViewerType.Unspecified) {
                if (OfficeEnvironment.Word.IsAvailable && OfficeEnvironment.Word.Version != OfficeVersion.UNKNOWN)
                {
                    ev = new OfficeDocView(element);
                }
                else
                {
                    string msg = SR.GetString("WordNotAvailWarning");
                    EGMessageBox.Show(this, msg, appName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					ev = new RtfView(element);
				}
			}
			else {
				CreateExternalViewer(options.RtfViewer, options.RtfPreferredViewerPath, element);
			}
			return ev;
		}

		private ElementView CreatePdfElementView(Element element)
		{
			ElementView ev = null;
			if (options.PdfViewer == ViewerType.System || options.PdfViewer == ViewerType.Unspecified) {
				//check for Adobe Reader
				if (!AutoRegister.IsComponentAvailable("CA8A9780-280D-11CF-A24D-444553540000"))
				{
					string msg = SR.GetString("AcrobatNotDetectedWarning", CultureInfo.CurrentUICulture);
					// No is the default button and returns null with no view; Yes still opens the
					// in-process browser view.
					if (DialogResult.No == EGMessageBox.Show(this, msg, appName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2)) 
					{
						return null;
					}
				}

				ev = new BrowserView(element);
			}
			else {
				CreateExternalViewer(options.PdfViewer, options.PdfPreferredViewerPath, element);
			}
			return ev;
		}

		private ElementView CreateEditorView(Element element)
		{
			ElementView ev = null;
			// canShow starts true, so only the size check decides between the editor and an
			// external program.
			bool canShow = true;
			// Ignore HTML external viewer option, because we can always show the HTML result in our built-in editor.

			if (canShow) {
				canShow = CanDisplayInProcess(element);
			}
			if (canShow) {
				ev = new EnhancedEditorView(element);

				// Report text opens with all its regions collapsed.
				if (element.Type == ElementType.ReportText) {
					((EnhancedEditorView) ev).CollapseAll();
				}
			}
			else {
				// We can't show the result in the editor, so let's try an external viewer
				string fileOpenerAppPath = ShlwApi.GetExecutableRegisteredForExtension(".txt");
				// The program registered for .txt is used unless none is found or it is this
				// application's own executable, which would open the file here again; in those
				// cases notepad is started.
				if (string.IsNullOrEmpty(fileOpenerAppPath) ||
					fileOpenerAppPath.EndsWith("JalraLin.exe", StringComparison.InvariantCultureIgnoreCase))
				{
					fileOpenerAppPath = "notepad";
				}

				CreateExternalViewer(ViewerType.External, fileOpenerAppPath, element);
			}
			return ev;
		}

		private ElementView CreateUnknownElementView(Element element)
		{
			ODSResult odsr = element as ODSResult;
			// A non-image ODS result whose default name has an extension can be opened outside.
			// For example, "out.xlsx" gives ".xlsx", and a non-empty friendly app name for it
			// triggers the question.
			if (odsr != null && !odsr.IsImage) 
            {
				string defaultfileName = odsr.DefaultFileName;
				if (defaultfileName != null) 
                {
					int dotLoc = defaultfileName.LastIndexOf('.');
					if(dotLoc >= 0) 
                    {
						string ext = defaultfileName.Substring(dotLoc);
						string friendlyAppName = ShlwApi.GetFriendlyAppNameByExtension(ext);

						if (!String.IsNullOrEmpty(friendlyAppName)) 
                        {
							string msg = String.Format(CultureInfo.CurrentUICulture, SR.GetString("UnrecognizedFileOpenExternallyFormatted"), friendlyAppName);
							DialogResult result = EGMessageBox.Show(this, msg, appName, MessageBoxButtons.YesNo, 
								MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

							if (DialogResult.Yes == result) 
                            {
								// GetTempFileName creates an empty, uniquely named file. Renaming
								// it with the extension added (for example "tmp1A2.tmp" to
								// "tmp1A2.tmp.xlsx") keeps the name unique and lets the shell
								// choose the program by extension.
								string tempFileName = Path.GetTempFileName();
								string newTempFileName = tempFileName + ext;
								File.Move(tempFileName, newTempFileName);

								odsr.Export(new SaveAsPath(new FileInfo(newTempFileName))); 
								System.Diagnostics.Process.Start(newTempFileName);
								// Null tells the caller that no in-process view was created.
								return null;
							}
						}
					}
				}
			}

			// Always fall back to HTML
            return CreateHtmlElementView(element);
		}

		private bool CanDisplayInProcess(Element element)
		{
			bool canShow = true;
			IFileElement fileElement = element as IFileElement;
			if (fileElement != null) 
            {
				FileInfo fileInfo = new FileInfo(fileElement.LocalFilePath);
				// The option counts millions of bytes, so 50 gives 50,000,000. The L suffix keeps
				// the multiplication in long. A file that does not exist counts as displayable.
				long thresholdSize = options.ResultsSizeThreshold * 1000000L; // size in bytes
				if (fileInfo.Exists && fileInfo.Length > thresholdSize) 
                {					
					string msg = SR.GetString("FileTooBigWillOpenExternallyFormatted", CultureInfo.CurrentUICulture);
					string msgFormatted = string.Format(CultureInfo.CurrentUICulture, msg, element.Label);
					EGMessageBox.Show(this, msgFormatted, appName, MessageBoxButtons.OK, MessageBoxIcon.Information);
					
                    canShow = false;
				}
			}
			return canShow;
		}

		private void CreateExternalViewer(ViewerType viewerType, string preferredViewerPath, Element element)
		{
			IFileElement fileElement = element as IFileElement;
			bool viewerOpen = true;

			if (fileElement != null)
			{
				string filePath;
				IExportable exportableElement = element as IExportable;
				// Embedded files, ODS results and logs are first exported to a GUID-named file (32
				// hex digits from format "N") in the application temp folder, and that copy is
				// opened.
				if (exportableElement != null && (fileElement.Embedded || element is ODSResult || element is Log))
				{
					filePath = SharedEnvironment.ApplicationTempFolder;
					filePath = Path.Combine(filePath, Guid.NewGuid().ToString("N") + "." + exportableElement.DefaultExtension);

					SaveAsPath path = new SaveAsPath(new FileInfo(filePath));
					exportableElement.Export(path);
				}
				else
				{
					filePath = fileElement.LocalFilePath;
				}

				string path2 = string.Empty;
				string cmdLine = string.Empty;
				
				// An external viewer gets the file as a quoted argument, so paths with spaces
				// arrive whole. Otherwise the file itself is started and the shell picks the
				// program.
				if (viewerType == ViewerType.External)
				{
					path2 = preferredViewerPath;
					cmdLine = string.Format("\"{0}\"", filePath);
				}
                else
				{
					path2 = filePath;
				}

				try
				{
					System.Diagnostics.Process.Start(path2, cmdLine);
				}
				catch (Win32Exception e)
				{
					// Only Win32Exception is caught here; it leads to the shared error message
					// below. An element that is not a file element gets the same message.
					_logger.Error("CreateExternalViewer() - Error opening external viewer", e);
					viewerOpen = false;
				}
			}
			else
			{
				viewerOpen = false;
			}

			if (!viewerOpen)
			{
				string msg = SR.GetString("UnableToOpenExternalViewer");
				App.ShowErrorMessage(msg);
			}
		}

		private void EditorEditError(object sender, DocumentEditResultEventArgs e)
		{
			// Save as code task if result is read-only
			if (DocumentEditResult.ReadOnly == e.DocumentEditResult)
			{
				EnhancedEditorView editor = sender as EnhancedEditorView;
				// A failed edit on a read-only result offers to make a code task from its code.
				CreateCodeTaskFromCode(editor);
			}
		}

		private void EditorCaretMoved(object sender, CaretPositionEventArgs e)
		{
			String text = String.Format(SR.GetString("EditorCaretLocation"), e.Line, e.Column);		
			m_StatusBar.Caret = text;
			// The edit and run commands follow the text and the selection (their keys work only while enabled).
			_UpdateAllEditCommands();
			_UpdateProgramItemsForActiveElement();
		}

		private bool CreateCodeTaskFromCode(EnhancedEditorView editor)
		{
			bool result = false;

			if (editor != null)
			{
				Code code = editor.Element as Code;
				if (code != null)
				{
					// True once the editor holds a Code element, whether or not the user is
					// authorized or agrees to create the task.
					result = true;

					if (ActionProxy.IsAuthorized(eProgID.CreateCodeTaskFromCode))
					{
						string msg = SR.GetString("CreateCodeTaskFromCode.Text");
						string appName = SR.GetString("AppName");

						if (DialogResult.Yes == EGMessageBox.Show(msg, appName, MessageBoxButtons.YesNo))
						{
							// The new task is placed in the default process flow, added to the
							// project and opened.
							CodeTask task = new CodeTask(code, GetDefaultProcessFlow().ID);
							project.AddElement(task);
							OpenElementView(task);
						}
					}
				}
			}

			return result;
		}

        #region File Menu
        private void OnFileOpenProject(object sender, System.EventArgs e)
        {
            DoOpenProjectDialog();
        }

        private void OnFileOpenOther(object sender, EventArgs e)
        {
			// Offers every file type and every open-as choice.
			OpenItemsFromLocalOrServer(SR.GetString("File"), FODFilters.AllFileTypesFilters, null, FODFilters.AllOpenAsDisplayNames, FODFilters.AllOpenAsValues, true);
        }

		private void OnFileOpenData(object sender, EventArgs e)
		{
			// Limited to data filters and data set folders, and opened only as data.
			OpenItemsFromLocalOrServer(SR.GetString("FileOpenDlg.Title"), FODFilters.OpenDataFilters, new Type[] { typeof(OMDataset) }, new string[] { "Data" }, new OpenAs[] { OpenAs.OpenAsData }, true);
		}

		private void OnFileOpenCode(object sender, EventArgs e)
		{
			// Programs open as OpenAs.Default, which adds them through AddExistingCode (and the program MRU).
			OpenItemsFromLocalOrServer(SR.GetString("FileOpenDlg.Title"), FODFilters.Filter(Filters.FileDisplayFilter, true), null, new string[] { "Program" }, new OpenAs[] { OpenAs.Default }, true);
		}

		private void OnFileOpenReport(object sender, EventArgs e)
		{
			// The report filters are followed by an all-files filter, joined with the "|"
			// separator used in dialog filter strings.
			OpenItemsFromLocalOrServer(SR.GetString("FileOpenDlg.Title"), ReportFilesFilter + "|" + FODFilters.Filter(Filters.All), null, new string[] { "Report" }, new OpenAs[] { OpenAs.Default }, true);
		}

		/// <summary>
		/// Lets the user choose a cube of the metadata folders, adds it to the project and opens its view.
		/// </summary>
		private void OnFileOpenOLAPCube(object sender, EventArgs e)
		{
			// The dialog keeps its settings in a file in the application data folder.
			// InitialLocationKey names the start folder remembered for cubes.
			using (FileOpenDialog ofd = new FileOpenDialog(SharedEnvironment.ApplicationDataFolder + "\\" + FileOpenDialog.SettingsFileName))
			{
				ofd.Title = SR.GetString("FOD.OpenOlapCube.Title");
				ofd.Filespaces.Add(new GARRETRAFoldersFilespace(new Type[] { typeof(OlapCube) }));
				ofd.InitialLocationKey = "OpenOlapCube";
				if (ofd.ShowDialog(this) == DialogResult.OK)
				{
					OpenElementView(AddExistingCube(ofd.SelectedDNADecoder));
				}
			}
		}

		private void OnFileOpenFromExchange(object sender, EventArgs e)
		{
			ShowDataProviderMissing("Microsoft Exchange");
		}

		private void OnFileOpenFromOLEDB(object sender, EventArgs e)
		{
			ShowDataProviderMissing("an OLE DB provider");
		}

		/// <summary>
		/// Asks for an ODBC data source (a DSN or a connection string) and a table, reads the table into a data set of
		/// WORK on the default server, adds it to the flow and opens it. A failing source shows the driver's message.
		/// </summary>
		private void OnFileOpenFromODBC(object sender, EventArgs e)
		{
			string source, table;
			using (Form dialog = new Form())
			{
				DialogLayout.InitDialog(dialog, "Open From ODBC", 560, 110);
				TableLayoutPanel grid = DialogLayout.AddGrid(dialog);
				TextBox sourceBox = DialogLayout.AddRow(grid, "&Data source (DSN or connection string):", new TextBox(), false);
				TextBox tableBox = DialogLayout.AddRow(grid, "&Table:", new TextBox(), false);
				FlowLayoutPanel buttons = DialogLayout.AddButtonRow(dialog);
				dialog.CancelButton = DialogLayout.AddButton(buttons, "Cancel", DialogResult.Cancel);
				dialog.AcceptButton = DialogLayout.AddButton(buttons, "OK", DialogResult.OK);
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				// The text is read inside the using block, before the dialog is disposed.
				source = sourceBox.Text.Trim();
				table = tableBox.Text.Trim();
			}
			try
			{
				System.Data.DataTable data = new System.Data.DataTable();
				// Text containing "=" is used as a full connection string; anything else is taken
				// as a DSN name, so "Sales" becomes "DSN=Sales".
				using (OdbcConnection connection = new OdbcConnection(source.Contains("=") ? source : "DSN=" + source))
				using (OdbcDataAdapter adapter = new OdbcDataAdapter("SELECT * FROM " + table, connection))
				{
					// Fill opens and closes the connection itself and loads every row of the
					// table.
					adapter.Fill(data);
				}
				Server server = (Server)new Broker().Root.Servers[Server.DefaultServerName];
				server.GARRETRAWorkspace();
				// The data set goes into WORK on the default server, named by MakeValidName from
				// the table name plus the data set extension.
				DNADecoder decoder = DecoderFactory.Create(new SaveAsPath((Library)server.Libraries[Data.WorkLibrary], DataSourceManager.MakeValidName(table) + Library.DataSetExtension));
				new DataSourceManager(decoder).SaveData(data);
				AddExistingData(decoder, true);
			}
			catch (DllNotFoundException)
			{
				ShowDataProviderMissing("an ODBC data source");
			}
			catch (Exception ex) when (ex is OdbcException || ex is SDSException)
			{
				App.ShowErrorMessage(this, ex.Message);
			}
		}

		/// <summary>
		/// Tells the user that data from <paramref name="source"/> cannot be opened: its provider is not installed here.
		/// </summary>
		private void ShowDataProviderMissing(string source)
		{
			string msg = string.Format(CultureInfo.CurrentUICulture, "Opening data from {0} needs a data provider that is not installed on this computer.", source);
			EGMessageBox.Show(this, msg, appName, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Shows the open dialog for project files (and, when the metadata server keeps work in progress, its projects)
		/// and opens the chosen project in place of the current one.
		/// </summary>
		private void DoOpenProjectDialog()
		{
			// Project folders are offered only when a metadata provider is connected and keeps
			// work in progress; otherwise no folder types are passed.
			Type[] folderTypes = MetadataHelper.IsActiveProviderConnected && MetadataHelper.ActiveProviderHasWIP ? new Type[] { typeof(EGProject) } : null;
			List<DNADecoder> decoders = ChooseItemsToOpen(SR.GetString("FileOpenDlg.Title"), FODFilters.Filter(Filters.ProjectFile), folderTypes, false, "InitialSaveLocationForProjects");
			// A null list means nothing was chosen. Otherwise only the first decoder is opened.
			if (decoders != null)
			{
				OpenExistingProject(decoders[0]);
			}
		}

		private void OnNewProject(object sender, EventArgs e)
		{
			OpenNewProject();
		}

		private void OnNewData(object sender, EventArgs e)
		{
			AddNewData();
		}

		private void OnNewCode(object sender, EventArgs e)
		{
			AddNewCode();
		}

		private void OnNewNote(object sender, EventArgs e)
		{
			// The new note is tied to the element that is active at the moment.
			AddNewNote(ActiveElement);
		}

		private void OnFileNewProcessFlow(object sender, EventArgs e)
		{
			AddNewProcessFlow();
		}

		private void OnFileNewStoredProcess(object sender, EventArgs e)
		{
			AddNewStoredProcess();
		}

		/// <summary>
		/// Adds an empty report to the default process flow and opens it.
		/// </summary>
		private void OnNewReport(object sender, EventArgs e)
		{
			ContainerElement flow = GetDefaultProcessFlow();
			// Nothing happens when there is no default process flow. The report's name comes from
			// project.GetUniqueName with the base "Report".
			if (flow != null)
			{
				ReportBuilderElement report = new ReportBuilderElement(project.GetUniqueName("Report"), flow.ID, false);
				project.AddElement(report);
				OpenElementView(report);
			}
		}

		private void OnFileSaveProject(object sender, EventArgs e)
		{
			SaveProject();
		}

		private void OnFileSaveProjectAs(object sender, EventArgs e)
		{
			SaveAsProject(false);
		}

		private void OnCloseProject(object sender, EventArgs e)
		{
			CloseProject();
		}
        #endregion
	}
}
