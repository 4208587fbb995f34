/*
 * Opens project elements for the main window, either as an embedded view (CreateViewForElement) or
 * as a modal dialog or wizard (ShowDialogForElement), and tracks the views already open. Both
 * openers first resolve shortcuts to their targets, stop with a message on dangling shortcuts or
 * on elements that carry a recorded error, and then branch on the element type. The "new step"
 * methods create export, send-to, publish and ordered-list steps, and run them when the user
 * confirms. The lookup methods search the visible panels of every content area, plus the
 * m_CachedViewPanels list of closed-but-kept views. CloseAllElementViews fills that cache,
 * FindElementInCache can take a view back out of it, and ClearCachedElementViews closes and
 * empties it.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

using log4net;
using log4net.Config;

using GARRETRA.EG.Controls;
using GARRETRA.EG.Controls.EGProjectTreeView;
using GARRETRA.EG.Controls.PubSub;
using GARRETRA.EG.Options;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.SDS;
using GARRETRA.EG.SDS.Model;
using StoredProcess = GARRETRA.EG.ProjectElements.StoredProcess;
using GARRETRA.EG.SDS.Model.Proxies;
using GARRETRA.EG.SDS.Util;
using GARRETRA.SharedUI;
using GARRETRA.EG.SDS.Views;
using GARRETRA.EG.DataAccess;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.DataAccess.Credentials;
using GARRETRA.EG.DataAccess.OpenDialogs;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.StoredProcessAuthoring;
using GARRETRA.EG.Utilities;
using GARRETRA.EG.InstallInfo;
using GARRETRA.SharedPrompting;
using GARRETRA.Shared;
using GARRETRA.Shared.AddIns;
using GARRETRA.Shared.FileSelectionDialogs;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.Shared.MSOffice;
using GARRETRA.Shared.Parameters;
using GARRETRA.Report.Viewer;
using GARRETRA.Tasks.GARRETRACodeAnalyzer;
using GARRETRA.Tasks.ImportData;
using GARRETRA.EG.SDS.Dialogs;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.EG.Controls.StyleEditor;
using GARRETRA.SharedImages;
using GARRETRA.Shared.AddIns.Consumers;
using GARRETRA.EG.ProjectElementViews;

namespace GARRETRA.EG.JalraLin
{
    public sealed partial class MainForm : Form
    {
        #region Load Views for Components

        /// <summary>
        /// Takes an Element and create the associated view for it and 
        /// add it to this windows mdi childs collection.
        /// </summary>
        /// <param name="el"></param>
        /// <returns>A ElementView of the apropriat type for the Element.
        /// If viewing of the Element's type is not supported, null is returned.
        /// </returns>
        private ElementView CreateViewForElement(Element el)
        {
            #region Preconditions
            if (el == null)
                throw new ArgumentNullException("el");
            #endregion

            #region Shortcut Management
            // A disposed element gets no view; returning null makes the caller treat it as an
            // unsupported type.
            if (el.IsDisposed)
                return null;

            // refEl is the element whose content is actually shown, while el stays the element the
            // user picked; el's ParentedLabel is still used for some window titles below.
            Element refEl = el;
            if (el.Type == ElementType.ShortCutToElement)
            {
                // A data shortcut is swapped for its target only when the target is missing or is
                // new data. Any other data shortcut stays a shortcut and falls into the
                // ShortCutToElement case, which builds a DataView on the shortcut itself. The null
                // test runs first, so the cast to Data is reached only for a real target.
                if (refEl is ShortCutToData)
                {
                    // If it's a shortcut to a new data element, open the new data itself (a dangling one gives null); other data shortcuts stay as they are
                    if (((ShortCutToData)refEl).ReferenceElement == null || ((Data)((ShortCutToData)refEl).ReferenceElement).IsNewData)
                    {
                        refEl = ((ShortCutToData)refEl).ReferenceElement;
                    }
                }
                else
                {
                    // If it's a shortcut to any other type, open the shortcut target, not the shortcut
                    refEl = ((ShortCutToElement)refEl).ReferenceElement;
                }
            }

            // If we get nulls, we have dangling shortcuts.  Tell the user, and let them decide what they want to do.
            if (refEl == null)
            {
                // The message of the ViewException raised by the DataView constructor for a null
                // element is reused as the dangling-shortcut text. If no exception is raised,
                // nothing is shown, but null is still returned.
                try
                {
                    new DataView(null);
                }
                catch (ViewException e)
                {
                    string eText = e.Message;
                    string caption = SR.GetString("AppName");
                    EGMessageBox.Show(eText, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return null;
            }

            // Show Error Message if the results are errors
            if (refEl.HasError && 
                (refEl.Type != ElementType.Data) &&
                (refEl.Type != ElementType.ShortCutToElement) &&
                (refEl.Type != ElementType.Task) &&                
                (refEl.Type != ElementType.ExternalFile) )
            {
                // These types handle their own error state below or elsewhere, so they are exempt
                // from the check. For any other type, a stored error stops the open with its
                // message; a HasError flag without an ErrorException lets the open continue.
                Exception ex = refEl.ErrorException;
                if (ex != null)
                {
                    App.ShowErrorMessage(this, ex.Message);
                    return null;
                }
            }
            #endregion

            #region Created View For Element Type
            // Stays null for any type without a case below, or when a case fails or is cancelled;
            // the caller gets null in that situation.
            ElementView theView = null;

            // Each branch either assigns a view, or shows its own message and leaves theView null,
            // so the styling step after the switch only ever touches a real view.
            switch (refEl.Type)
            {
                #region CUBE
                case ElementType.CUBE:
                    try
                    {
                        // The cube view gets the window's options and a handler that lets it ask
                        // this form to create a slice.
                        MDDBView newMDDB = new MDDBView(refEl, options);                       
                        newMDDB.RegisterCreateSliceRequestHandler(new CreateSliceHandler(this.CreateSliceRequest));
                        theView = newMDDB;
                        // A successful open clears a stale error flag, so the error check above
                        // does not block the next open of this element.
                        if (refEl.HasError)
                            refEl.HasError = false;
                    }
                    catch (ViewException ex)
                    {
                        // Marking the element with HasError makes later opens fail fast through
                        // the error check, unless a later successful open clears the flag again.
                        refEl.HasError = true;
                        string failedToOpenCubeFormat = SR.GetString("FailedToOpenCube");
                        string failedToOpenCube = string.Format(failedToOpenCubeFormat, refEl.Label, ex.Message);
                        _logger.Warn(failedToOpenCube, ex);
                        EGMessageBox.Show(this, failedToOpenCube, SR.GetString("FailedToOpenCubeTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        theView = null;
                    }
                    catch (UserCancelledException)
                    {
                        theView = null;
                    }
                    catch (SDSException sdsEx)
                    {
                        // An SDSException carrying USER_CANCELLED is treated like
                        // UserCancelledException: no message, no error flag, no view. Any other
                        // code is reported the same way as a ViewException.
                        if (sdsEx.ErrorCode == eErrorCodes.USER_CANCELLED)
                            theView = null;
                        else
                        {
                            refEl.HasError = true;
                            string failedToOpenCubeFormat = SR.GetString("FailedToOpenCube");
                            string failedToOpenCube = string.Format(failedToOpenCubeFormat, refEl.Label, sdsEx.Message);
                            _logger.Warn(failedToOpenCube, sdsEx);
                            EGMessageBox.Show(this, failedToOpenCube, SR.GetString("FailedToOpenCubeTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            theView = null;
                        }
                    }
                 
                    break;
                # endregion

                # region OM_DATA_MODEL_DATA
                case ElementType.OM_DATA_MODEL_DATA:
                    try
                    {
                        // OM data views catch only ViewException; the error message is shown and
                        // the flag is left as it was.
                        theView = new DataView(refEl);
                        if (refEl.HasError)
                            refEl.HasError = false;
                    }
                    catch (ViewException ex)
                    {
                        App.ShowErrorMessage(this, ex.Message);
                        theView = null;
                    }
                    break;
                # endregion

                # region EDITOR, TEXT
                case ElementType.EDITOR:
                    {
                        // The title comes from el rather than refEl, so an editor opened through a
                        // shortcut is titled by the shortcut's label.
                        EnhancedEditorView newView = new EnhancedEditorView(refEl);
                        theView = newView;
                        theView.UseElementLabelAsTitle = false;
                        theView.Text = el.ParentedLabel;
                        newView.EditError += EditorEditError;
                        // The Disposed handler detaches EditorEditError, so a closed editor no
                        // longer calls into this form.
                        newView.Disposed += delegate(object sender, EventArgs ea) { newView.EditError -= EditorEditError; };
                        break;
                    }
               
                case ElementType.Note:
                case ElementType.Text:
                    theView = new RtfView(refEl);
                    break;
                # endregion

                # region LOG, CODE, RESULT (list)
                case ElementType.RESULT:
                case ElementType.Log:
                case ElementType.Code:
                case ElementType.ProjectLog:
                    // CreateEditorView may return null, hence the guard before the title is set;
                    // as with the editor case, the title comes from el.
                    theView = CreateEditorView(refEl);
                    if (theView != null)
                    {
                        theView.UseElementLabelAsTitle = false;
                        theView.Text = el.ParentedLabel;
                    }
                    break;
                # endregion

                # region DATA, USERDATA, SHORTCUTTOELEMENTTYPE
                case ElementType.Data:
                case ElementType.USERDATA:
                case ElementType.ShortCutToElement:
                    try
                    {
                        // Data views are given this window's height, and any exception from the
                        // constructor is caught, not only ViewException.
                        theView = new DataView(refEl, this.Height);
                        if (refEl.HasError)
                            refEl.HasError = false;
                    }
                    catch (Exception ex)
                    {
                        string caption = string.Format(SR.GetString("AppName"));

                        // Only shortcuts to output data get the special handling. For them, the
                        // whole InnerException chain is searched for MemberNotFoundException,
                        // which marks an output table that the step has not written yet.
                        if ((refEl is ShortCutToData) &&
                            (((ShortCutToData)refEl).LeafType == ShortCutDataLeafType.Output))
                        {
                            bool bExceptionFound = true;
                            // The chain is walked outer to inner; for example, a wrapper exception
                            // whose inner exception is MemberNotFoundException still counts as a
                            // match.
                            for (Exception eo = ex ; eo != null ; eo = eo.InnerException)
                            {
                                if (eo is DataAccess.DataModel.MemberNotFoundException)
                                {
                                    bExceptionFound = false; // prevents the ex.Message from being displayed
                                    break;
                                }
                            }

                            if (!bExceptionFound)
                            {
                                // When the expected output table was not yet written, we'll display a special warning instead
                                string warningMessage = string.Format(SR.GetString("OutputDataDoesNotExistWarning.Format.Text"), refEl.Label);
                                EGMessageBox.Show(warningMessage, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                // This break leaves the switch, not the loop. theView is still
                                // null because the constructor threw, and the generic error box
                                // below is skipped.
                                break;
                            }
                        }

                        // Reached for every failure except the missing-output case: the view is
                        // dropped and the raw exception message is shown as an error.
                        theView = null;
                        string eText = ex.Message;
                        EGMessageBox.Show(eText, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    break;
                # endregion

                # region REPORT, SHORTCUTTOREPORT
                case ElementType.Report:
                case ElementType.ReportBuilderElement:
                case ElementType.SHORTCUTTOREPORT:
                    // Reports, report-builder elements and report shortcuts all share one factory.
                    theView = CreateReportElementView(refEl);
                    break;
                # endregion

                # region ODSRESULT
                case ElementType.ODSResult:
                    {
                        ODSResult odsRes = refEl as ODSResult;

                        try
                        {
                            // LocalFilePath is read only to log which file is opened. A
                            // FileNotFoundException from that read is swallowed, so the view is
                            // still chosen by ResultType.
                            string tmpFile = odsRes.LocalFilePath;
                            _logger.Info("OpenElementView() - Opening view of local file: " + tmpFile);
                        }
                        catch (FileNotFoundException)
                        {
                            // ignore
                        }

                        // Each ODS output format maps to the matching generic view factory; any
                        // unlisted type gets the unknown-element view.
                        switch (odsRes.ResultType)
                        {
                            case ODSResult.ODSResultTypes.RTF:
                                theView = CreateRtfElementView(refEl);
                                break;

                            case ODSResult.ODSResultTypes.ODSPackage:
                                theView = CreateReportElementView(refEl);
                                break;

                            case ODSResult.ODSResultTypes.LST:
                                theView = CreateEditorView(refEl);
                                break;

                            case ODSResult.ODSResultTypes.HTML:
                                theView = CreateHtmlElementView(refEl);
                                break;

                            case ODSResult.ODSResultTypes.PDF:
                                theView = CreatePdfElementView(refEl);
                                break;

                            default:
                                theView = CreateUnknownElementView(refEl);
                                break;
                        }
                    }
                    break;
                # endregion

                # region TASK
                case ElementType.Task:
                    {
                        // Only Code tasks have an embedded view, an editor. Every other task type
                        // leaves theView null here; those tasks are opened through
                        // ShowDialogForElement instead.
                        SubmitableElement elementAsSubmitable = refEl as SubmitableElement;
                        if (elementAsSubmitable != null && elementAsSubmitable.TypeOfTask == TaskType.Code)
                        {
                            theView = new EnhancedEditorView(refEl);
                        }
                        break;
                    }
                # endregion
                
                # region CAPTURE
                case ElementType.Document:
                case ElementType.CAPTURE:
                    // Documents and captures are both shown in a browser view.
                    theView = new BrowserView(refEl);
                    break;
                # endregion
                
                # region EXTERNALFILE, VBSFile
                case ElementType.ExternalFile:
                    // External-file types without a case here leave theView null. That includes
                    // the database files that ShowDialogForElement hands to the import wizard.
                    ExternalFile elementAsExternalFile = refEl as ExternalFile;
                    if (elementAsExternalFile != null)
                    {
                        switch (elementAsExternalFile.ExternalFileType)
                        {
                            case ExternalFileType.CODE:
                            case ExternalFileType.PLAINTEXT:
                                theView = CreateEditorView(refEl);
                                break;

                            case ExternalFileType.HTML_DUMP:
                                theView = CreateHtmlElementView(refEl);
                                break;

                            case ExternalFileType.REPORT_DUMP:
                                theView = CreateReportElementView(refEl);
                                break;

                            case ExternalFileType.PDF:
                                theView = CreatePdfElementView(refEl);
                                break;

                            case ExternalFileType.RTF:
                            case ExternalFileType.FORMATTED:
                                theView = CreateRtfElementView(refEl);
                                break;

                            case ExternalFileType.PROGRAM:
                            case ExternalFileType.VBATOOL:
                                theView = new OfficeDocView(refEl);
                                break;
                        }
                    }

                    // This check runs after the external-file switch, so an element that is a
                    // VBSFile always ends up with an editor view, replacing anything chosen above.
                    VBSFile elementAsVBSFile = refEl as VBSFile;
                    if (elementAsVBSFile != null)
                    {
                        theView = CreateEditorView(refEl);
                    }
                    break;
                # endregion
            }

            #endregion

            // Setup form style
            if (theView != null)
            {
                // Making the view a non-top-level, borderless form lets it be hosted inside a
                // panel of this window instead of floating.
                theView.TopLevel = false;
                theView.FormBorderStyle = FormBorderStyle.None;
                // These handlers let the main form track the view's closing, its status events and
                // its focus. They are attached only once the view exists, so failed opens leave no
                // subscriptions behind.
                theView.Closed += OnElementViewClosed;
                
                // We are going to monitor the status of all the ElementView
                // we open, to update the toolbar param prompt status and
                // the process flow
                theView.ElementViewEvent += OnElementViewEvent;
                theView.ElementViewGotFocus += OnChildWindowActivated;
                theView.Enter += HandleElementViewEnter;
            }

            // Null means "nothing to show": unsupported type, dangling shortcut, stored error,
            // cancel or a failed open.
            return theView;
        }


        /// <summary>
        /// Show the dialog of a ProjectElement, if it has one.
        /// </summary>
        /// <param name="el">ProjectElement.</param>
        /// <returns>
        /// <b>True</b> if the project element has a dialog (and to force the element to be updated).
        /// <b>False</b> If no dialog.
        /// </returns>
        /// <exception cref="ArgumentNullException">If the specified Element is null.</exception>
        private bool ShowDialogForElement(Element el)
        {
            #region Preconditions
            if (el == null)
                throw new ArgumentNullException("el");
            #endregion

            // A disposed element reports "no dialog" so that nothing further is attempted for it.
            if (el.IsDisposed)
                return false;

            Element refEl = el;
            if (el.Type == ElementType.ShortCutToElement)
            {
                // Unlike CreateViewForElement, every shortcut, data shortcuts included, is
                // replaced by its target here, since dialogs act on the underlying element.
                refEl = ((ShortCutToElement)refEl).ReferenceElement;
            }

            // If we get nulls, we have dangling shortcuts.  Tell the user, and let them decide what they want to do.
            if (refEl == null)
            {
                // The dangling-shortcut case returns true, telling the caller the element was
                // handled, so no view is tried afterwards.
                try
                {
                    new DataView(null);
                }
                catch (ViewException e)
                {
                    string eText = e.Message;
                    string caption = SR.GetString("AppName");
                    EGMessageBox.Show(eText, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return true;
            }

            // Show Error Message if the results are errors
            if (refEl.HasError &&
                (refEl.Type != ElementType.Data) &&
                (refEl.Type != ElementType.Task) &&
                (refEl.Type != ElementType.OM_DATA_MODEL_DATA) &&
                (refEl.Type != ElementType.ExternalFile))
            { 
                // The exemption list differs from the view path: OM data is exempt here, while
                // shortcuts need no exemption because they were all resolved above.
                Exception ex = refEl.ErrorException;
                if (ex != null)
                {
                    App.ShowErrorMessage(this, ex.Message);
                    return true;
                }
            }

	        // Cases that return true have shown a dialog or a message. Those that break, or return
	        // false, fall through to the final false so the caller can try a view instead.
	        switch (refEl.Type)
	        {
                # region ORDEREDLIST
                case GARRETRA.EG.ProjectElements.ElementType.ORDEREDLIST:
                    OrderList barList = refEl as OrderList;
                    // Create list
                    using (OrderedListDialog ld = new OrderedListDialog(barList))
                    {
                        // The ordered list is edited in place. The returned list is run only when
                        // the dialog ends with OK and its DialogState is Normal.
                        DialogResult listResult = ld.ShowDialog();
                        // DoEvents lets the window repaint after the modal dialog closes, before
                        // the process-list run starts.
                        System.Windows.Forms.Application.DoEvents();
                        if ((listResult == DialogResult.OK) && (ld.DialogState == DialogStates.Normal))
                        {
                            ProcessListEventArgs pea = new ProcessListEventArgs(barList.GetProcessList());
                            OnRunProcessFlowEvent(ld, pea);
                        }
                    }
                    return true;
                #endregion

                #region TASK
                case ElementType.Task:
                    {
                        // A task that is not a SubmitableElement has no dialog and leaves through
                        // the final return false.
                        SubmitableElement elSubmitable = refEl as SubmitableElement;

                        if (elSubmitable == null)
                            break;

                        // Append, query and filter tasks reopen their own editors through helpers.
                        // Export, send-to and publish tasks rebuild and optionally rerun their
                        // step. Plain and generated-code tasks open a task view.
                        switch (elSubmitable.TypeOfTask)
                        {
                            case TaskType.APPEND:
                                OpenAppendTask(elSubmitable as AppendTask, false);
                                return true;

                            case TaskType.QUERY:
                                OpenExistingQuery(elSubmitable as Query);
                                return true;

                            case TaskType.SIMPLEQUERY:
                                OpenExistingFilter(elSubmitable as SimpleQuery);
                                return true;

                            case TaskType.Export:
                        	{
                        		// BeginTask and EndTask bracket the whole wizard session on the
                        		// existing export task.
                        		ExportTask exportTask = elSubmitable as ExportTask;
								bool aborted = false;
								try
								{
									exportTask.BeginTask();
									// The flag is set once BeginTask returns and is not cleared
									// afterwards. The finally block therefore calls EndTask
									// whenever BeginTask succeeded, on OK, on Cancel or on an
									// exception.
									aborted = true;
								    // Both navigation options follow the user's rights: file
								    // system browsing needs EXSTRFILE, and server browsing needs
								    // EXSAVEDATA.
								    ExportWizard wz = new ExportWizard(exportTask)
								                          {
								                              AllowFileSystemNavigation =
								                                  ActionProxy.IsAuthorized(eProgID.EXSTRFILE),
								                              AllowGarretraServersNavigation =
								                                  ActionProxy.IsAuthorized(eProgID.EXSAVEDATA)
								                          };
								    if (wz.ShowWizard(this) == DialogResult.OK)
									{
										// The recipe is rebuilt from the wizard's settings and the
										// task's view refreshed before anything runs.
										exportTask.SetupJobRecipe(project);
										exportTask.OnUpdateView(EventArgs.Empty);

										// PrepareToRunElement may return a different element than
										// the one passed in, or null to skip the run. A different
										// element is ended here after submission, while the
										// original task is ended in the finally block.
										SubmitableElement solutionElement = PrepareToRunElement(exportTask, false, null);
										if (solutionElement != null)
										{
											SubmitElement(solutionElement);
											if (!ReferenceEquals(solutionElement, exportTask))
												solutionElement.EndTask();
										}
									}
									wz.Dispose();
									
								}
								finally
								{
									if (aborted)
										exportTask.EndTask();
								}
							return true;
                        	}
                            case TaskType.SENDTOTASK:
                        	{
                        		// Same BeginTask/EndTask pairing as the export case; the flag
                        		// again turns true only after BeginTask succeeds.
                        		SendToTask sendToTask = elSubmitable as SendToTask;
								bool aborted = false; 
								try
								{
									sendToTask.BeginTask();
									aborted = true;
									SendToWizard wizz = new SendToWizard(sendToTask);
									// Without mail rights, the wizard still opens, but in
									// read-only mode with a marked title, after a warning that
									// names the element the user clicked.
									if (!ActionProxy.IsAuthorized(eProgID.EMSENDMAIL))
									{
										if (wizz != null)
											wizz.ReadOnlyMode = true;
										wizz.Text = String.Format(SR.GetString("WizardTitleReadOnly"), wizz.Text);
										string noModifyMsgFormat = SR.GetString("WizardModifyNotAuthorized.Format.Text");
										string noModifyMsg = string.Format(noModifyMsgFormat, el.Label);
										EGMessageBox.Show(this, noModifyMsg, appName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
									}
									if (wizz.ShowWizard(this) == DialogResult.OK)
									{
										// Accepting the wizard refreshes the project's shortcut
										// links for the task even when no mail is sent now.
										project.UpdateShortcutAssociations(sendToTask);
										// The recipe is rebuilt and the job submitted only when
										// the user chose to send immediately; otherwise only the
										// saved settings change.
										if (sendToTask.SendMailNow)
										{
											sendToTask.SetupJobRecipe(project);

											SubmitableElement solutionElement = PrepareToRunElement(sendToTask, true, null);
											if (solutionElement != null)
											{
												SubmitElement(solutionElement);
												if (!ReferenceEquals(solutionElement, sendToTask))
													solutionElement.EndTask();
											}
										}
									}
									wizz.Dispose();
								}
								finally
								{
									if (aborted)
										sendToTask.EndTask();
								}


							return true;
						}
                            case TaskType.PUBLISH:
                                {
                                    PublishAction pubAction = elSubmitable as PublishAction;

                                    if (pubAction != null)
                                    {
                                        Publisher thePublisher = pubAction.thePublisher;
                                        // The publisher is captured as a serialization string
                                        // before the wizard edits it, so a cancelled wizard can be
                                        // rolled back by rebuilding the publisher from that
                                        // string.
                                        string oldSerial = thePublisher.GetSerializationString();
                                        PublishWizard pw = new PublishWizard(ref thePublisher);

                                        try
                                        {
                                            // As with send-to, users without MODIFYPUBLISH get a
                                            // read-only wizard plus a warning instead of being
                                            // refused.
                                            if (!ActionProxy.IsAuthorized(eProgID.MODIFYPUBLISH))
                                            {
                                                if (pw != null)
                                                    pw.ReadOnlyMode = true;
                                                pw.Text = String.Format(SR.GetString("WizardTitleReadOnly"), pw.Text);
                                                string noModifyMsgFormat = SR.GetString("WizardModifyNotAuthorized.Format.Text");
                                                string noModifyMsg = string.Format(noModifyMsgFormat, el.Label);
                                                EGMessageBox.Show(this, noModifyMsg, appName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            }

                                            // The wizard asks this callback when the user wants to
                                            // add items to the package.
                                            pw.GetNewItemsCallback = PublishHelper.ShowAddItemsDialog;
                                            if (pw.ShowDialog(this) == DialogResult.OK)
                                            {
                                                project.UpdateShortcutAssociations(pubAction);
                                                if (pubAction != null)
                                                {
                                                    // On OK, the action is selected in the tree and run
                                                    // at once.
                                                    SelectElement(pubAction);
                                                    RunSubmitableElement(pubAction, false, null);
                                                }
                                            }
                                            else
                                            {
                                                // Non-saved wizard changes should be rolled back....
                                                pubAction.thePublisher = new Publisher(oldSerial);
                                            }
                                            // The task's view is refreshed on both OK and Cancel
                                            // so that it shows the kept or restored publisher.
                                            pubAction.OnUpdateView(EventArgs.Empty);

                                            // If the publish was from a shortcut, the view associated with the shortcut must also be refreshed.
                                            if (el is ShortCutToTask)
                                            {
                                                el.OnUpdateView(EventArgs.Empty);
                                            }
                                        }
                                        finally
                                        {
                                            // The wizard is disposed in the finally block, so it
                                            // is released even if running or refreshing throws.
                                            if (pw != null)
                                            {
                                                pw.Dispose();
                                                pw = null;
                                            }
                                        }
                                    }
                                }   // End case "PUBLISHACTION"
                                return true;

                            // Plain and generated-code tasks open a task view rather than a
                            // wizard.
                            case TaskType.TASK:
                            case TaskType.GENERATEDCODING:
                                OpenTaskView(refEl);
                                return true;

                            default:
                                break;
                        }
                        // Task types without a dialog reach the final return false.
                        break;
                    }
                #endregion

                # region SCHEDULE
                case ElementType.SCHEDULE:

                    // Disallow modify if they don't have privilege:
                    if (!ActionProxy.IsAuthorized(eProgID.SCHEDULE))
                    {
                        // Users without SCHEDULE rights only get a warning naming the element;
                        // true is returned so no view is opened either.
                        string noModifyMsgFormat = SR.GetString("ScheduleModifyNotAuthorized.Format.Text");
                        string noModifyMsg = string.Format(noModifyMsgFormat, el.Label);
                        EGMessageBox.Show(this, noModifyMsg, appName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return true;
                    }

                    // A direct cast: a SCHEDULE element is expected to be a ScheduleElement, and
                    // anything else throws InvalidCastException here.
                    ScheduleElement schedule = (ScheduleElement)refEl;

                    // If StartScheduler returns false, no schedule dialog is shown, but the
                    // element still counts as handled.
                    if (StartScheduler())
                    {
                        // A schedule not yet registered in the scheduler is created only if the
                        // user answers Yes; No ends the handling with nothing changed.
                        if (!schedule.IsInScheduler)
                        {
                            // Schedule will be created on next run and if project has triggers it will be shown in scheduler
                            string msgPart1 = SR.GetString("NotScheduled");
                            DialogResult result1 = MessageBox.Show(this, msgPart1, appName, MessageBoxButtons.YesNo);

                            if (result1 == DialogResult.Yes)
                            {
                                schedule.OpenNew(this.Handle);
                            }
                            else
                            {
                                return true;
                            }
                        }
                        else
                        {
                            // A registered schedule opens its existing definition, owned by this
                            // window's handle.
                            schedule.OpenExisting(this.Handle);
                        }

                        // If user chooses not to schedule, give them the option to discard the schedule definition
                        if (!schedule.IsScheduled)
                        {
                            // After the scheduler dialog closes, a schedule left without triggers
                            // prompts, naming the project, whether to discard it; Yes tidies the
                            // scheduler and closes the definition if it is empty.
                            string msgPart1 = SR.GetString("NoTriggersWarning");
                            var msg = string.Format(msgPart1, project.Label);
                            DialogResult result1 = MessageBox.Show(this, msg, appName, MessageBoxButtons.YesNo);

                            if (result1 == DialogResult.Yes)
                            {
                                schedule.CleanUp(bTidyScheduler: true, bCloseIfEmpty: true);                            
                            }
                        }
                    }

                    return true;
                    #endregion

                # region EXTERNALFILE
                case ElementType.ExternalFile:
                    // If the element is a DB file, call the import wizard to update it
                    bool isDBFile = false;
                    // The decoder is read from refEl, the resolved file. The checks try the
                    // decoder first, then its IMPLEMENTATION_TYPE property against each database
                    // family, and stop at the first match.
                    DNADecoder decoder = ((ExternalFile)refEl).Decoder;
                    
                    // Get the information...
                    if (ExternalFileFilters.IsDBFile(decoder))
                        isDBFile = true;
                    else if (ExternalFileFilters.IsDBaseFile(decoder.GetProperty(DNADecoder.eProperties.IMPLEMENTATION_TYPE)))
                        isDBFile = true;
                    else if (ExternalFileFilters.IsParadoxFile(decoder.GetProperty(DNADecoder.eProperties.IMPLEMENTATION_TYPE)))
                        isDBFile = true;
                    else if (ExternalFileFilters.IsExcelFile(decoder.GetProperty(DNADecoder.eProperties.IMPLEMENTATION_TYPE)))
                        isDBFile = true;
                    else if (ExternalFileFilters.IsAccessFile(decoder.GetProperty(DNADecoder.eProperties.IMPLEMENTATION_TYPE)))
                        isDBFile = true;
                    else if (ExternalFileFilters.IsLotusFile(decoder.GetProperty(DNADecoder.eProperties.IMPLEMENTATION_TYPE)))
                        isDBFile = true;

                    if (isDBFile)
                    {
                        // Database-like files reopen through a new import task built for el, which
                        // may be the shortcut the user clicked rather than the file itself.
                        this.AddImportTask(el);
                        return true;
                    }
                    // Other external files have no dialog; false lets the caller open them as a
                    // view.
                    return false;
                # endregion
                
                #region STOREDPROCESS
                case ElementType.StoredProcess:
                    // Stored processes always open their wizard, with an empty string and null for
                    // the remaining arguments.
                    InvokeStoredProcessWizard((StoredProcess)refEl, string.Empty, null, null, null);
                    return true;
                #endregion

                #region CUBETASK
                case ElementType.CUBETASK:
                    
                    // refEl as CubeTask yields null for a non-cube task, and that null is passed
                    // on unchecked.
                    OpenExistingCubeTask(refEl as CubeTask);
                    return true;
                #endregion

                #region INFOMAP
                case ElementType.InformationMap:
                    // If the element is <any> ShortCutToInfoMap, we'll have to open the Import Wizard(Import task node)
                    if (el is ShortCutToInfoMap)
                    {
                        // An information map opened through a shortcut starts an import task. A
                        // map opened directly breaks out and returns false, so it gets no dialog
                        // here.
                        AddImportInfoMapTask(el);
                        return true;
                    }
               
                    break;
                # endregion
	        }
            // Reached for every type and subtype without a dialog.
            return false;
        }

		#region New steps (the create twins of ShowDialogForElement)

		private void OnCreateOrderedList(object sender, EventArgs e)
		{
			// Menu or toolbar handler; the sender and event arguments are not used.
			CreateOrderedList();
		}

		/// <summary>
		/// Creates an ordered list in the default process flow and edits it; Run runs its items. The list is added
		/// before the dialog opens (the dialog offers the runnable items of the list's project) and removed on Cancel.
		/// </summary>
		private void CreateOrderedList()
		{
			// Without a default process flow there is nowhere to add the list, so nothing happens.
			ContainerElement flow = GetDefaultProcessFlow();
			if (flow == null)
				return;

			// The new list is named by the project's default-name rule and placed in the default
			// flow.
			OrderList list = new OrderList(project.GetDefaultElementName(ElementType.ORDEREDLIST), flow.ID);
			// The list must exist in the project before the dialog opens; it is removed again on
			// any result other than OK.
			project.AddElement(list);
			using (OrderedListDialog dialog = new OrderedListDialog(list))
			{
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					project.DeleteItemNoPrompt(list);
				}
				else if (dialog.DialogState == DialogStates.Normal)
				{
					// A list accepted with a non-Normal DialogState stays in the project but is
					// not run.
					OnRunProcessFlowEvent(dialog, new ProcessListEventArgs(list.GetProcessList()));
				}
			}
		}

		/// <summary>
		/// Adds a step that exports <paramref name="element"/> to a file, set up with the export wizard, and runs it.
		/// </summary>
		private void ExportElementAsStep(Element element)
		{
			// Elements that cannot be exported as a step are ignored silently, as are calls with
			// no element or no open project.
			if (element == null || project == null || !element.CanExportAsStep)
				return;

			// The task is created but not added yet; if the wizard is cancelled it is simply
			// dropped, and the project is never touched.
			ExportTask task = new ExportTask(element, StepContainer(element), project);
			using (ExportWizard wizard = new ExportWizard(task))
			{
				wizard.AllowFileSystemNavigation = ActionProxy.IsAuthorized(eProgID.EXSTRFILE);
				wizard.AllowGarretraServersNavigation = ActionProxy.IsAuthorized(eProgID.EXSAVEDATA);
				// The using block disposes the wizard on both paths, including this early return.
				if (wizard.ShowWizard(this) != DialogResult.OK)
					return;
			}
			project.AddElement(task, false);	// not auto-opened: that would show the wizard again
			// A new export step always runs at once, after its recipe is written.
			SetupNewStep(task, () => task.SetupJobRecipe(project), true);
		}

		/// <summary>
		/// Adds a step that mails <paramref name="element"/>, set up with the send-to wizard; it runs at once when the
		/// user asked the wizard to send the mail now.
		/// </summary>
		private void SendMailAsStep(Element element)
		{
			// Same guards as the export step, using the send-to capability instead.
			if (element == null || project == null || !element.CanSendToAsStep)
				return;

			// Mail rights are checked before anything is built; unlike the existing-step path,
			// there is no read-only wizard here.
			if (!ActionProxy.IsAuthorized(eProgID.EMSENDMAIL))
			{
				EGMessageBox.Show(this, "You are not authorized to send e-mail.", appName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// As with export, the task only joins the project after the wizard ends with OK.
			SendToTask task = new SendToTask(element, StepContainer(element), project);
			using (SendToWizard wizard = new SendToWizard(task))
			{
				if (wizard.ShowWizard(this) != DialogResult.OK)
					return;
			}
			project.AddElement(task, false);
			// The step runs only when the wizard's SendMailNow option is set; otherwise it is
			// added with its recipe written but left idle.
			SetupNewStep(task, () => task.SetupJobRecipe(project), task.SendMailNow);
		}

		/// <summary>
		/// Writes the recipe of a step just added (links its source, makes its code) and runs it when asked.
		/// </summary>
		private void SetupNewStep(SubmitableElement task, System.Action setupJobRecipe, bool run)
		{
			// Only InvalidOperationException is caught, from either the recipe or the run; the
			// step stays in the project and the user sees the message.
			try
			{
				// The recipe is written before the view refresh, so the refreshed view reflects
				// the linked source and generated code.
				setupJobRecipe();
				task.OnUpdateView(EventArgs.Empty);
				if (run)
				{
					RunSubmitableElement(task, false, null);
				}
			}
			catch (InvalidOperationException ex)
			{
				EGMessageBox.Show(this, ex.Message, appName);
			}
		}

		/// <summary>
		/// The container a new step on <paramref name="element"/> goes to: the element's own, else the default process flow.
		/// </summary>
		private string StepContainer(Element element)
		{
			// For example, an element whose Container is empty gets the default flow's ID, while
			// one in a flow keeps that flow's ID. If there is no default flow in the empty case,
			// GetDefaultProcessFlow() returns null and dereferencing it throws.
			return string.IsNullOrEmpty(element.Container) ? GetDefaultProcessFlow().ID : element.Container;
		}

		private void OnShowPublishWizard(object sender, EventArgs e)
		{
			// A toolbar item can name its target element in Tag; any other sender, or a Tag that
			// is not an Element, falls back to the active element.
			CreatePublisher((sender as ToolStripItem)?.Tag as Element ?? ActiveElement);
		}

		/// <summary>
		/// Publishes <paramref name="element"/>: fills a publisher's package with it, lets the user edit it in the publish
		/// wizard, then adds a publish step next to the element and runs it.
		/// </summary>
		private void CreatePublisher(Element element)
		{
			// Missing element, missing project or missing publishing rights end the call silently.
			if (element == null || project == null || !ActionProxy.IsAuthorized(Broker.PublishingID))
				return;

			// A project collection gets an explicit error, whereas other elements that cannot be
			// published are ignored silently.
			if (element is ProjectCollection)
			{
				App.ShowErrorMessage(this, SR.GetString("Publish.EG Project Error"));
				return;
			}
			if (!element.CanPublish)
				return;

			Publisher publisher = new Publisher();
			// The package starts out holding just this element, laid out with the window's
			// options, before the wizard opens.
			PublishHelper.AddElementsToPackage(publisher, new Element[] { element }, options);
			using (PublishWizard wizard = new PublishWizard(ref publisher))
			{
				wizard.GetNewItemsCallback = PublishHelper.ShowAddItemsDialog;
				// On Cancel nothing has been added to the project, so there is nothing to undo.
				if (wizard.ShowDialog(this) != DialogResult.OK)
					return;
			}
			// The publish action takes the project's default publish-task name and sits beside the
			// element, or in the default flow.
			PublishAction action = new PublishAction(project.GetDefaultTaskName(TaskType.PUBLISH), StepContainer(element), publisher);
			project.AddElement(action, false);
			// The new step is selected before it runs, as in the existing-publish path.
			SelectElement(action);
			RunSubmitableElement(action, false, null);
		}

		#endregion

        #endregion // Load Views for Components

        #region Close - Cached element
        /// <summary>
        /// Find an open view of a specified ProjectElement.
        /// </summary>
        /// <param name="e">The Element</param>
        /// <returns></returns>
        private ContentViewPanel FindElementView(Element e)
        {
            // Unlike FindElementViewEx, a null element is an error here rather than a "not found".
            if (e == null)
                throw new ArgumentNullException("e");
            // Searches only visible panels across every content area; cached views are found
            // through FindElementInCache.
            foreach (ContentPanel contentArea in MainForm.AllContentPanels)
            {
                foreach (ContentViewPanel ep in contentArea.VisiblePanels)
                {
                    // Disposed panels may still be listed and are skipped.
                    if (ep.IsDisposed)
                        continue;

                    if (ep.Element == e)
                        return ep;

                    // A view opened on a data shortcut also counts as a view of the shortcut's
                    // target. Only the panel side is resolved, so a shortcut passed in as e
                    // matches only its own panel.
                    if (ep.Element is ShortCutToData && ((ShortCutToData)ep.Element).ReferenceElement == e)
                        return ep;
                }
            }
            // Null means e is not shown in any content area.
            return null;
        }

        /// <summary>
        /// A looser search than FindElementView: two different objects can match when they describe
        /// the same data or are linked programs.
        /// </summary>
        internal ContentViewPanel FindElementViewEx(Element element)
        {
            // Null input is "not found" rather than an error.
            if (element == null)
                return null;

            foreach (ContentPanel contentArea in MainForm.AllContentPanels)
            {
                foreach (ContentViewPanel ep in contentArea.VisiblePanels)
                {
                    if (ep.Element != null)
                    {
                        Element cachedElement = ep.Element;
                        // Two Data elements match through IsSameData, so separately loaded objects
                        // over one table find the same view. A Data pair that is not the same does
                        // not fall through to the shortcut comparison below.
                        if (element.Type == ElementType.Data && cachedElement.Type == ElementType.Data)
                        {
                            Data data = element as Data;
                            Data cachedData = cachedElement as Data;
                            if ((data != null) && (cachedData != null) && data.IsSameData(cachedData))
                                return ep;
                        }
                        else if (element.Type == ElementType.OM_DATA_MODEL_DATA && cachedElement.Type == ElementType.OM_DATA_MODEL_DATA)
                        {
                            // OM data pairs are compared the same way with their own IsSameData.
                            OMData omData = element as OMData;
                            OMData cachedOMData = cachedElement as OMData;
                            if ((cachedOMData != null) && (omData != null) && omData.IsSameData(cachedOMData))
                                return ep;
                        }
                        else if (ElementsAreLinkedPrograms(element, cachedElement))
                        {
                            // Linked programs are checked before identity, so either side of the
                            // link finds the other's view.
                            return ep;
                        }
                        else if (ElementsAreTheSame(cachedElement, element, true))
                        {
                            // Last, plain identity with one level of shortcut resolution on each
                            // side, for example a shortcut to a task matches that task's view.
                            return ep;
                        }
                    }
                }
            }
            // No visible panel matched.
            return null;
        }


        /// <summary>
        /// Search our cached list of views for a view on a specified Element.  Optionally, remove that view from the cached list.
        /// This removal is used when it we reopen a view, since we always close a view before causing it to be visible.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="bRemoveIfFound"></param>
        /// <returns></returns>
        private ContentViewPanel FindElementInCache(Element element, bool bRemoveIfFound)
        {
            if (element == null)
                return null;

            // The first cached panel that matches by identity, shortcut target or program link
            // wins.
            foreach (ContentViewPanel evp in m_CachedViewPanels)
            {
                if (ElementsAreTheSame(evp.Element, element, true))
                {
                    if (bRemoveIfFound)
                    {
                        // The loop returns right after removing the panel, so the enumeration does
                        // not continue over the changed list.
                        this.m_CachedViewPanels.Remove(evp);
                    }
                    return evp;
                }
                else if (ElementsAreLinkedPrograms(element, evp.Element))
                {
                    if (bRemoveIfFound)
                    {
                        this.m_CachedViewPanels.Remove(evp);
                    }
                    // Same removal rule for the linked-program match.
                    return evp;
                }
            }

            return null;
        }

        /// <summary>
        /// Reference identity, optionally looking through one level of ShortCutToElement on each
        /// side.
        /// </summary>
        private bool ElementsAreTheSame(Element e1, Element e2, bool bCheckShortcuts)
        {
            // Identical references, including two nulls, match before any shortcut is examined.
            if (e1 == e2)
                return true;
            if (bCheckShortcuts)
            {
               // Only direct shortcuts are resolved, so a shortcut to a shortcut is compared by
               // its first target.
               Element e1Check = e1 is ShortCutToElement ? ((ShortCutToElement)e1).ReferenceElement : e1;
               Element e2Check = e2 is ShortCutToElement ? ((ShortCutToElement)e2).ReferenceElement : e2;
               if (e1Check == e2Check)
                   return true;
            }
            return false;
        }

        /// <summary>
        /// Add an ElementViewPanel to our cache of previously visible views.  It can be re-shown
        /// later without going back to the IDataSourceProvider, and it will save on memory if never re-shown.
        /// Note: when the project is closed or the last process flow closed, then any element in this
        /// cache is discarded.
        /// </summary>
        /// <param name="viewPanel"></param>
        private void AddElementToCache(ContentViewPanel viewPanel)
        {
            // A panel without an element could never be matched by the cache lookups, so it is not
            // stored.
            if (viewPanel.Element == null)
                return; // Should never happen.

            // Removing before adding keeps one entry per panel and moves a re-cached panel to the
            // end; caching panel P into [P, Q] gives [Q, P].
            this.m_CachedViewPanels.Remove(viewPanel);
            this.m_CachedViewPanels.Add(viewPanel);
        }

        /// <summary>
        /// Close all element views associated with a particular content area, some being cached, some being disposed
        /// </summary>
        /// <param name="contentArea"></param>
        /// <returns></returns>
        private bool CloseAllElementViews(ContentPanel contentArea)
        {
            // The short form always removes the panels, even from an area that holds a process
            // flow.
            return CloseAllElementViews(contentArea, false);
        }

        private bool CloseAllElementViews(ContentPanel contentArea, bool leaveFlowOpen)
        {
            // Element loading is suspended while panels are moved to the cache and removed; the
            // previous setting is restored in the finally block, even on an exception.
            bool bCurrentSuspend = contentArea.SuspendElementLoading;
            contentArea.SuspendElementLoading = true;
            try
            {
                ContentPanel otherContent = null;
                // With several content areas, the first one that is not contentArea becomes
                // otherContent; only that one area is checked below.
                if (MainForm.AllContentPanels.Count > 1)
                {
                    int i=0;
                    // For example, if contentArea is first in the list, the loop skips index 0 and
                    // takes index 1.
                    otherContent = MainForm.AllContentPanels[i++];
                    while (otherContent == contentArea)
                    {
                        otherContent = MainForm.AllContentPanels[i++];
                    }
                }

                // A panel also visible in the other area stays live there, so it is not cached;
                // every other panel is kept for reuse.
                foreach (ContentViewPanel viewPanel in contentArea.VisiblePanels)
                {
                    if ((otherContent == null) ||
                        (!otherContent.Contains(viewPanel)))
                    {
                        this.AddElementToCache(viewPanel);
                    }
                }

                // Panels are removed unless the caller asked to keep the flow and this area
                // actually holds a process flow; in that case cached panels also stay visible.
                if (!leaveFlowOpen || !contentArea.ContainsProcessFlow)
                    contentArea.RemoveAllViewPanels();
            }
            finally
            {
                contentArea.SuspendElementLoading = bCurrentSuspend;
            }

            // Always true; the value lets the call sit beside methods that can refuse.
            return true;
        }

        /// <summary>
        /// Clear all locally cached Element Views 
        /// </summary>
        /// <returns></returns>
        private bool ClearCachedElementViews()
        {
            // A snapshot array is walked, so closing panels cannot disturb the enumeration.
            ContentViewPanel[] arrPanels = m_CachedViewPanels.ToArray();
            foreach (ContentViewPanel cvp in arrPanels)
            {
                // The closed handler is detached before Close so that closing a cached panel does
                // not trigger the normal closed-view handling.
                cvp.Closed -= OnContentViewPanelClosed;
                // The first panel whose Close returns false stops the clearing: false is returned,
                // panels closed earlier in the loop stay closed, and the list is not cleared.
                if (!cvp.Close())
                    return false;
            }
            // Reached only when every cached panel agreed to close.
            m_CachedViewPanels.Clear();

            return true;
        }

        /// <summary>
        /// Collects the visible panels of every content area into a new list, which later changes
        /// to the panels' own collections do not affect.
        /// </summary>
        private List<ContentViewPanel> GetAllOpenElementViews()
        {
            List<ContentViewPanel> allViewPanels = new List<ContentViewPanel>();
            foreach (ContentPanel contentArea in MainForm.AllContentPanels)
            {
                // A panel visible in two areas appears once for each area.
                allViewPanels.AddRange(contentArea.VisiblePanels.ToArray());
            }
            return allViewPanels;
        }
        #endregion // Close - Cached element
    }
}
