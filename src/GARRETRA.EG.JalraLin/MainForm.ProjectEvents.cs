/*
 * These handlers keep the main window in step with the project collection: dropped objects, added,
 * renamed, removed and deleted elements, project save and open, large result downloads, import
 * tasks, adding existing code, cube and data items, and conditional processing. Most collection
 * handlers check InvokeRequired and re-post themselves to the UI thread with BeginInvoke, so their
 * work can finish after the event source has returned. They share ActiveData, ActiveElement, the
 * project, the options and pcsFlowView. RunNewImportTask clears promptToBeDeleted around its own
 * DeleteItem so that OnElementToBeDeleted does not ask the user to confirm that deletion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.Services;
using System.Windows;
using System.Windows.Forms;
using System.Xml;

using log4net;
using GARRETRA.EG.Controls;
using GARRETRA.EG.Controls.EGProjectTreeView;
using GARRETRA.EG.DataAccess;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.DataAccess.OpenDialogs;
using GARRETRA.EG.Options;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.EG.ProjectElementViews;
using GARRETRA.EG.SDS.Model;
using GARRETRA.EG.SDS.Model.Proxies;
using GARRETRA.EG.SDS.Util;
using GARRETRA.EG.SDS.Views;
using GARRETRA.EG.StoredProcessAuthoring;
using GARRETRA.EG.Utilities;
using GARRETRA.Shared;
using GARRETRA.Shared.AddIns;
using GARRETRA.Shared.FileSelectionDialogs;
using Microsoft.Win32;
using GARRETRA.Shared.MSOffice;
using GARRETRA.SharedImages;
using GARRETRA.SharedUI;
using GARRETRAInterop;
using TaskStatus=System.Threading.Tasks.TaskStatus;
using System.Linq;
using GARRETRA.EG.JobManagement.Results;
using GARRETRA.EG.SDS.Dialogs;
using GARRETRA.EG.DataAccess.Credentials;
using GARRETRA.EG.JalraLin.Forms;

namespace GARRETRA.EG.JalraLin
{
  /// <summary>
    /// The Guide Application's main window
    /// </summary>

    public sealed partial class MainForm : System.Windows.Forms.Form
    {
        #region ProjectCollection Events
        //---------------------------ProjectCollection Events ------------

        /// <summary>
        /// Handles marshalled drag-and-drop events from tree view.
        /// </summary>
        private void OnObjectDropped(object sender, ProjectCollectionEventArgs ea)
        {
            // The whole handler is wrapped so that a failure while adding the dropped object is
            // logged and shown to the user instead of propagating back to the drag-and-drop
            // source.
            try
            {
                // The decoder describes what was dropped; when it is null the drop is ignored,
                // even if an element was the drop target.
                DNADecoder dec = ea.Decoder;
                if (dec != null)
                {
                    // The drag event could have come from the repository


                    if (ea.element != null)
                    {
                        // If the drop was done on one of the elements in the project, make that element active
                        ActiveElement = ea.element;
                    }

                    // A decoder that can create the object goes through AddSDSObjectToProject; any
                    // other decoder is handled as a local item, after ActiveElement has already
                    // been moved to the drop target.
                    if (dec.CanCreateObject)
                    {
                        AddSDSObjectToProject(dec);
                    }
                    else
                    {
                        AddExistingLocalItem(dec);
                    }
                }
            }
            catch (Exception e)
            {
                // The log receives the full exception while the user sees only its message.
                _logger.Error("OnObjectDropped() - Error", e);
                App.ShowErrorMessage(this, e.Message);
            }
        }
        /// <summary>
        /// Implements ProjectCollection.ElementAddedHandler encapsulating behavior to be performed
        /// when an element is added, such as autodisplay.
        /// </summary>
        private void ElementAdded(object sender, ProjectCollectionEventArgs ea)
        {
            // The event arguments are unpacked so the element-based overload below can also be
            // called directly with an explicit auto-open flag.
            Element element = ea.element;
            bool bUseAutoOpenSetting = ea.UseAutoOpenSetting;
            ElementAdded(element, bUseAutoOpenSetting);
        }

        /// <summary>
        /// Convenience method to call when an element is added, such as autodisplay.
        /// </summary>
        /// <param name="bUseAutoOpenSetting">If false, don't obey AutoOpen settings.</param>
        private void ElementAdded(Element element, bool bUseAutoOpenSetting)
        {
            // A null element is ignored.
            if (element != null)
            {
                // Because OnElementAdded may queue this work with BeginInvoke, the element can be
                // disposed before it runs; such elements are skipped entirely.
                if (element.IsDisposed)
                {
                    return; // this element has already been subsequently disposed, and will therefore be ignored
                }

                // Options are read on each call, so a change to the auto-display settings applies
                // to the next added element.
                EGOptions options = ProjectCollection.AppOptions;

                // If the added element (task, result, data) can be input data, as used in
                // the Assign Data Dialog, set ActiveData to element
                if (element is ICanBeInputData)
                {
                    // ActiveData is set before the type switch, so it changes even when no view is
                    // opened, for example when bUseAutoOpenSetting is false.
                    ActiveData = element;
                }

                // A view is opened only when bUseAutoOpenSetting is true and, for most types, the
                // matching option is on; with bUseAutoOpenSetting false no view opens here for any
                // type. Example: a Task added with AutoDisplayData true and the flag true opens
                // its view; the same Task with the flag false stays closed.
                switch (element.Type)
                {
                    case ElementType.Task:
                    case ElementType.TaskRef:
                    case ElementType.Html:
                    case ElementType.Image:
                    case ElementType.Text:
                    case ElementType.Note:
                        if (options.AutoDisplayData && bUseAutoOpenSetting)
                        {
                            OpenElementView(element);
                        }
                        break;
                    // Generated results use the separate AutoDisplayGeneratedDataOrResults option
                    // instead of AutoDisplayData.
                    case ElementType.ODSResult:
                        ODSResult result = element as ODSResult;
                        // An element whose Type says ODSResult but which is not an ODSResult
                        // instance ends the method without opening anything.
                        if (result == null)
                            return;
                        switch (result.ResultType)
                        {
                            case ODSResult.ODSResultTypes.Table:
                                if (options.AutoDisplayGeneratedDataOrResults && bUseAutoOpenSetting)
                                {
                                    OpenElementView(element);
                                }
                                break;
                            case ODSResult.ODSResultTypes.Image:
                                if (options.AutoDisplayGeneratedDataOrResults && bUseAutoOpenSetting)
                                {
                                    OpenElementView(element);
                                }
                                break;
                            case ODSResult.ODSResultTypes.HTML:
                                if (options.AutoDisplayGeneratedDataOrResults && bUseAutoOpenSetting)
                                {
                                    OpenElementView(element);
                                }
                                break;
                            case ODSResult.ODSResultTypes.OtherResult:
                                if (options.AutoDisplayGeneratedDataOrResults && bUseAutoOpenSetting)
                                {
                                    OpenElementView(element);
                                }
                                break;
                            // Logs ignore both display options and open whenever
                            // bUseAutoOpenSetting is true.
                            case ODSResult.ODSResultTypes.Log:
                                if (bUseAutoOpenSetting)
                                {
                                    OpenElementView(element);
                                }
                                break;
                            // Any other result type is added without opening a view.
                            default:
                                break;
                        }
                        break;
                    // A new process flow is never auto-opened; the content drop-down is rebuilt
                    // and the flow is selected instead, regardless of options.
                    case ElementType.ProcessFlow:
                        this.ResetContentDropDown(true);
                        this.SelectElement(element);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Implements ProjectCollection.ElementAddedHandler encapsulating behavior to be performed
        /// when an element is added, such as autodisplay.
        /// If EG is in a different thread and is trying to modify controls directly without marshalling,
        /// this method is fired to allow for the smooth addition of the object to the TreeView.
        /// </summary>
        private void OnElementAdded(object sender, ProjectCollectionEventArgs ea)
        {
            // Null event arguments are ignored, both on the UI thread and off it.
            if (ea != null)
            {
                // Off the UI thread the work is queued to ElementAdded(sender, ea) and this method
                // returns immediately, so a raiser on a worker thread cannot assume the view is
                // open when the event returns.
                if (this.InvokeRequired)
                {
                    object[] args = new object[] { sender, ea };
                    this.BeginInvoke(new ProjectCollection.ElementAddedHandler(ElementAdded), args);
                    return;
                }
                ElementAdded(sender, ea);
            }
        }
        /// <summary>
        /// Opens the element's view on the UI thread, re-posting itself with the same arguments
        /// when called from another thread.
        /// </summary>
        private void HandleOpenElementView(object sender, ProjectCollectionEventArgs e)
        {
            if (e != null)
            {
                if (this.InvokeRequired)
                {
                    object[] args = new object[] { sender, e };
                    this.BeginInvoke(new ProjectCollection.ProjectCollectionEventHandler(HandleOpenElementView), args);
                    return;
                }
                this.OpenElementView(e.element, true);
            }
        }
        /// <summary>
        /// Refreshes an element's view only if some content panel already has it as its base
        /// element; an element not on screen is left closed.
        /// </summary>
        private void HandleUpdateElementView(object sender, ProjectCollectionEventArgs e)
        {
            if (e != null)
            {
                if (this.InvokeRequired)
                {
                    object[] args = new object[] { sender, e };
                    this.BeginInvoke(new ProjectCollection.ProjectCollectionEventHandler(HandleUpdateElementView), args);
                    return;
                }

                // The panel is passed to OpenElementView so the element is redisplayed in the
                // panel that already shows it.
                foreach (ContentPanel cp in MainForm.AllContentPanels)
                {
                    if (cp.BaseElement == e.element)
                    {
                        // redisplay this element if it is already active
                        this.OpenElementView(e.element, cp, true, null);
                        // Only the first matching panel is redisplayed.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Implements ProjectCollection.ElementToBeDeletedHandler encapsulating behavior to be performed
        /// </summary>
        private void OnElementToBeDeleted(object sender, ref ProjectCollectionEventArgs ea)
        {
            // The user is holding the Shift key down.  Don't prompt for deletions
            if (ModifierKeys == System.Windows.Forms.Keys.Shift)
            {
                // Returning leaves ea.Cancel unchanged, so the deletion goes ahead without a
                // prompt; the test is exact, so Shift combined with another modifier key still
                // prompts.
                return;
            }

            // promptToBeDeleted is turned off by RunNewImportTask while it deletes a cancelled
            // import task, so that internal deletion is not confirmed by the user.
            if (this.promptToBeDeleted)
            {
                System.Collections.SortedList elementList = ea.ElementList;
                // The arguments are passed by reference, so setting Cancel here reports the user's
                // refusal back to the collection that raised the event.
                ea.Cancel = this.PromptCancelDeleteElements(elementList);
            }
        }

		/// <summary>
		/// Asks whether the elements (the values of <paramref name="elements"/>) are to be deleted; true cancels the deletion.
		/// </summary>
		private bool PromptCancelDeleteElements(System.Collections.SortedList elements)
		{
			// With nothing to list there is nothing to confirm, and false lets the deletion
			// proceed.
			if (elements == null || elements.Count == 0)
				return false;

			// Each label goes on its own indented line; for two elements labelled A and B the text
			// is the question, then "    A", then "    B".
			StringBuilder text = new StringBuilder("Do you want to delete the following items?");
			foreach (Element element in elements.Values)
			{
				text.AppendLine().Append("    ").Append(element.Label);
			}
			// The second button, No, is the default, and any answer other than Yes, including
			// closing the box, cancels the deletion.
			return DialogResult.Yes != EGMessageBox.Show(this, text.ToString(), appName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
		}
        /// <summary>
        /// Implements ProjectCollection.ElementRemovedHandler encapsulating behavior to be performed
        /// when an element is removed.
        /// </summary>
        private void OnElementRemoved(object sender, ProjectCollectionEventArgs ea)
        {
            // Off the UI thread the handler re-posts itself and returns before the element is
            // removed from the drop-down.
            if (this.InvokeRequired)
            {
                object[] args = new object[] { sender, ea };
                this.BeginInvoke(new ProjectCollection.ElementRemovedHandler(OnElementRemoved), args);
                return;
            }
            // Only the content drop-down entry is removed here; closing views of deleted elements
            // is done by OnElementsHaveBeenDeleted.
            this.RemoveFromContentDropDown(ea.element);
        }
        /// <summary>
        /// Implements ProjectCollection.ElementsHaveBeenDeletedHandler encapsulating behavior to be performed
        /// when one or more elements have been deleted.
        /// </summary>
        private void OnElementsHaveBeenDeleted(object sender, ProjectCollectionEventArgs ea)
        {
            // Closing the views should not prompt the user
            // All of these elements have already been deleted
            List<ContentPanel> panelsToEmpty = new List<ContentPanel>();
            // Panels showing a deleted element are gathered first and emptied in a second loop, so
            // OnContentAreaEmpty does not run while AllContentPanels is being enumerated.
            foreach (ContentPanel cp in MainForm.AllContentPanels)
            {
                // ElementList is a sorted list keyed by something else, so the match is made
                // against its values, which are the deleted elements.
                if (ea.ElementList.ContainsValue(cp.BaseElement))
                {
                    panelsToEmpty.Add(cp);
                }
            }
            // Emptying a panel through this handler does not prompt, since the elements are
            // already gone from the project.
            foreach (ContentPanel cp in panelsToEmpty)
            {
                this.OnContentAreaEmpty(cp, EventArgs.Empty);
            }

            // Every panel drops the deleted elements with element loading suspended; the previous
            // SuspendElementLoading value is restored in finally even if RemoveElement throws.
            foreach (ContentPanel cp in MainForm.AllContentPanels)
            {
                bool bSuspendElementLoading = cp.SuspendElementLoading;
                cp.SuspendElementLoading = true;
                try
                {
                    foreach (Element deleteElement in ea.ElementList.Values)
                    {
                        cp.RemoveElement(deleteElement);
                    }
                }
                finally
                {
                    cp.SuspendElementLoading = bSuspendElementLoading;
                }
            }

            // For each deleted element the cached view is discarded, its drop-down entry is
            // removed, and a deleted condition link is also taken out of the decision it belongs
            // to.
            foreach (Element deleteElement in ea.ElementList.Values)
            {
                this.FindElementInCache(deleteElement, true);
                this.RemoveFromContentDropDown(deleteElement);

                if (deleteElement.Type == ElementType.Condition)
                {
                    RemoveFromCondition(deleteElement as Link);
                }
            }

            // The first content panel's active view decides what is selected afterwards: a view
            // with an element selects that element, no view opens the active process flow, and the
            // process flow view selects the active flow and refreshes its header. A view that has
            // no element and is not the flow view leaves the selection as it is.
            ContentViewPanel cvPanel = MainForm.AllContentPanels[0].ActiveViewPanel;
            if (cvPanel != null && cvPanel.Element != null)
            {
                this.SelectElement(cvPanel.Element);
            }
            else if (cvPanel == null)
            {
                this.OpenElementView(pcsFlowView.ActiveFlow);
            }
            else if(cvPanel.View == pcsFlowView)
            {
                this.SelectElement(pcsFlowView.ActiveFlow);
                ContentPanel cp = GetContentPanelForView(cvPanel);
                if (cp != null)
                {
                    // The header falls back to the localized process flow label when no flow is
                    // active.
                    if(pcsFlowView.ActiveFlow != null)
                        cp.HeaderText = pcsFlowView.ActiveFlow.Label;
                    else
                        cp.HeaderText = SR.GetString("ProcessFlowViewLabel");
                }
            }
            // Parameters are reported as modified after every bulk deletion, whichever branch ran
            // above.
            project.FireParametersModified();
        }
        /// <summary>
        /// Implements ProjectCollection.ElementRenamedHandler encapsulating behavior to be performed
        /// when an element is renamed.
        /// </summary>
        private void OnElementRenamed(object sender, ProjectCollectionEventArgs arg)
        {
            // Off the UI thread the rename is queued to MarshaledOnElementRenamed; on it the same
            // method is called directly.
            if (this.InvokeRequired)
            {
                object[] args = new object[] { sender, arg };
                this.BeginInvoke(new ProjectCollection.ElementRenamedHandler(MarshaledOnElementRenamed), args);
                return;
            }
            MarshaledOnElementRenamed(sender, arg);
        }
        private void MarshaledOnElementRenamed(object sender, ProjectCollectionEventArgs arg)
        {
            if (arg != null)
            {
                Element element = null;
                // Renaming a shortcut updates the view of the element it refers to, because the
                // view belongs to the referenced element.
                if (arg.element.Type == ElementType.TaskRef)
                {
                    ShortCutToElement shortCut = arg.element as ShortCutToElement;
                    element = shortCut.ReferenceElement;
                }
                else
                {
                    element = arg.element;
                }
                // Give the active view the element's new label when it is renamed
                ContentViewPanel cvPanel = FindElementView(element);
                // The view's caption is taken from the element's current label, which already
                // holds the new name.
                if (cvPanel != null && cvPanel.Element != null)
                {
                    cvPanel.Text = cvPanel.Element.Label;
                }

                // Rename the Panel Tab also
                foreach (ContentPanel cp in MainForm.AllContentPanels)
                {
                    if(cp.BaseElement != null)
                    {
                        cp.HeaderText = cp.BaseElement.Label;
                    }
                    else if (cp.ContainsProcessFlow && pcsFlowView.ActiveFlow != null)
                    {
                        cp.HeaderText = pcsFlowView.ActiveFlow.Label;
                    }
                }
            }
        }
        /// <summary>
        /// Implements ProjectCollection.ProjectBeingSavedHandler encapsulating behavior to be performed       
        /// </summary>
        private void OnProjectBeingSaved(object sender, ProjectCollectionEventArgs ea)
        {
            // begin serialized object
            XmlTextWriter xCollection = ea.xWriter;
            // Writes a MAINFORM_TAG element containing an ActiveData child with the element ID;
            // OnProjectOpening reads the same structure back, so the two must change together.
            // With no ActiveData an empty MAINFORM_TAG element is still written.
            if (xCollection != null)
            {
                xCollection.WriteStartElement(MAINFORM_TAG);
                if (ActiveData != null)
                {
                    xCollection.WriteElementString("ActiveData", ActiveData.ID);
                }
                xCollection.WriteEndElement();
            }
        }
        private void OnProjectOpening(object sender, ProjectCollectionEventArgs ea)
        {
            // The decoder's display name is logged when present, otherwise the form's name.
            _logger.InfoFormat("OnProjectOpening() - Project is opened: {0}", ea.Decoder != null ? ea.Decoder.DisplayName : this.Name);
            XmlNode xNode = ea.xNode;               

            // ActiveData is cleared first so a project saved without an ActiveData entry does not
            // keep the previous project's selection.
            ActiveData = null;
            if (xNode != null)
            {
                XmlNode node = xNode[MAINFORM_TAG];
                if (node != null)
                {
                    XmlElement activeDataNode = node["ActiveData"];
                    if (activeDataNode != null)
                    {
                        ActiveData = project.GetElement(activeDataNode.InnerText);
                        // The flow view receives the same element, or null when it cannot be input
                        // data.
                        pcsFlowView.ActiveData = ActiveData as ICanBeInputData;
                    }
                }
            }

            // Checking to see if the user owns this project
            bool addInsOwner = false;
            bool saveOwner = false;
            bool repositoryOwner = false;

            // For both the add-in and the save permission, the check-in action is consulted when
            // it exists and the older action is the fallback.
            if (ActionProxy.ActionExists(eProgID.CHECKIN_ADD_IN))
            {
                addInsOwner = ActionProxy.IsAuthorized(eProgID.CHECKIN_ADD_IN);
            }
            else
            {
                addInsOwner = ActionProxy.IsAuthorized(eProgID.ADD_INS_OWNERSHIP);
            }

            if (ActionProxy.ActionExists(eProgID.SIMPLE_CHECKIN_ADD_IN))
            {
                saveOwner = ActionProxy.IsAuthorized(eProgID.SIMPLE_CHECKIN_ADD_IN);
            }
            else
            {
                saveOwner = ActionProxy.IsAuthorized(eProgID.EG_SAVE);
            }

            repositoryOwner = ActionProxy.IsAuthorized(eProgID.SET_ACL);
            // Any one of the three permissions is enough to skip the warning.
            if ( (addInsOwner || saveOwner) || repositoryOwner )
            {
                return;
            }
            else
            {
                // The warning is keyed by name so the user can suppress it; its result is not
                // used, so the project opens whichever button is pressed.
                string message = String.Format(SR.GetString("SaveProjectChangesWillBeLost"), project.Label);
                
                EGMessageBox.DoNotShowAgain("SaveProjectChangesWillBeLost", this, message, appName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
           
            }
        }

        /// <summary>
        /// Runs the given autoexec flow, asking first unless AutoexecFlowAutomatic is set;
        /// declining leaves the flow unrun.
        /// </summary>
        private void ProcessTheAutoexecFlow(ContainerElement c)
        {
            bool result = true;
            if (!this.options.AutoexecFlowAutomatic)
            {
                result = System.Windows.Forms.DialogResult.Yes == EGMessageBox.Show(this, SR.GetString("AutoexecFlowFound"), SR.GetString("AutoexecFlowFoundTitle"), MessageBoxButtons.YesNo);
                // The user's answer is logged with the invariant culture so the log text does not
                // depend on locale.
                _logger.InfoFormat("ProcessTheAutoexecFlow() Run the autoexec flow? {0}", result.ToString(CultureInfo.InvariantCulture));
            }
            if (result)
            {
                _logger.InfoFormat("ProcessTheAutoexecFlow() Running autoexec flow: {0}", c.Label);
                // The flow becomes the flow view's active element before RunFlow is called, and
                // RunFlow takes no argument naming the flow.
                pcsFlowView.ActiveElement = c;
                pcsFlowView.RunFlow();
            }
        }

        #endregion

        #region Events
        // +++++++++++++++++++  Events  +++++++++++++

        private void HandleAllowResultDownload(object sender, CancelDownloadEventArgs e)
        {
            // The threshold is in decimal megabytes and is widened to long before multiplying so
            // large settings do not overflow int; a threshold of 5 gives 5,000,000 bytes, and a
            // download of exactly that size is allowed without asking.
            long limitBytes = ((long)options.ResultsSizeThreshold * 1000) * 1000;
            if (e.TotalBytes <= limitBytes)
            {
                return;
            }
            // Invoke, not BeginInvoke, is used so the user's answer is written to e.Cancel before
            // the downloader reads it.
            if (this.InvokeRequired)
            {
                object[] args = new object[] { sender, e };
                this.Invoke(new EventHandler<CancelDownloadEventArgs>(this.HandleAllowResultDownload), args);
                return;
            }

            string msg = SR.GetString("LargeFileWarning");
            // The localized warning is formatted with the total byte count of the download.
            msg = String.Format(msg, e.TotalBytes);
            DialogResult result = EGMessageBox.Show(this, msg, appName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (result == DialogResult.No)
            {
                // Answering No cancels the download and skips the recovery save.
                e.Cancel = true;
                return;                
            }

            // Before a large accepted download the project is saved for recovery.
            this.SaveForProjectRecovery(false);
        }        
        #endregion Events 
        #region Import_Project

        /// <summary>
        /// Handles an ON_DEMAND dragged local item.
        /// </summary>
        private void ImportFromElement(ShortCutToFile element)
        {
            // The import task is placed in the same container as the dragged shortcut.
            RunNewImportTask(new ImportTask(element, element.Container, project));
        }

        /// <summary>
        /// Imports file into current project, such as mdb, xls, and dbf types.  This feature is ON_DEMAND only.
        /// </summary>
        private void ImportFromFile(DNADecoder dec)
        {
            // Without a default process flow that is a PFD, the file is neither added nor
            // imported, and no message is shown.
            PFD pcsElement = GetDefaultProcessFlow() as PFD;
            if (pcsElement != null)
            {
                bool import = false;
                // The file is added as an element of the detected import type first, and the
                // import task then refers to it and goes into the default flow.
                Element element = AddExistingFile(dec, ExternalFileFilters.GetImportFileType(dec), ref import, false);
                if (element != null)
                {
                    RunNewImportTask(new ImportTask(element, pcsElement.ID, project));
                }
            }
        }
        /// <summary>
        /// Create an import task and run it, but just once.
        /// </summary>
        private void RunNewImportTask(ImportTask element)
        {
            // The current cursor is saved so the finally block can restore it on every exit after
            // the wait cursor is shown.
            Cursor currentCursor = Cursor.Current;
            
            // Authorization is checked before anything is added, so an unauthorized user gets a
            // message and the project is unchanged.
            if (!ActionProxy.IsAuthorized(createImportGuid.ToString()))
            {
                EGMessageBox.Show(SR.GetString("ImportDataNotAuthorized"));
                return;
            }


            bool willReenable = false;
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                // EndTask runs in finally only when BeginTask succeeded, which is what
                // willReenable records.
                element.BeginTask();
                willReenable = true;

                // The task is added to the project before its dialog is shown, so cancelling the
                // dialog must delete it again.
                project.AddElement(element);

                ShowResult rslt = ShowResult.Canceled;
                if ((rslt = element.Show(this)) == ShowResult.Canceled)
                {
                    // Prompting is switched off so OnElementToBeDeleted does not ask the user to
                    // confirm deleting the task they just cancelled.
                    this.promptToBeDeleted = false;
                    project.DeleteItem(element);
                    this.promptToBeDeleted = true;
                }
                else
                {
                    // A stale error flag is cleared so a later failed run does not show an old
                    // error icon.
                    if (element.HasError)
                    {
                        // remove the error icon so if it fails we don't have a left over error icon
                        element.HasError = false;
                    }
                    // Only the Run choice submits, and only after the server connection check
                    // passes; other non-cancel results keep the task unsubmitted.
                    if (rslt == ShowResult.Run)
                    {
                        if (CheckServerConnection(element))
                        {
                            SubmitElement(element);
                        }
                    }
                }

            }
            catch (ElementException e)
            {
                // Only ElementException is reported here; other exceptions propagate after the
                // finally block has ended the task and restored the cursor.
                App.ShowErrorMessage(e.Message);
            }
            finally
            {
                if (willReenable)
                {
                    element.EndTask();
                }
                Cursor.Current = currentCursor;
            }
        }

        #endregion

        #region AddExisting

        /// <summary>
        /// Routes a dropped or chosen local file either to the sheet selector, to an import task or
        /// to the generic add command, depending on whether it can be imported automatically and on
        /// the OpenImportableData option.
        /// </summary>
        internal void AddExistingLocalItem(DNADecoder decoder)
        {
            if (decoder == null)
            {
                throw new System.ArgumentNullException("decoder");
            }

            // The open mode is worked out before the log-file check because that check depends on
            // it.
            OpenAs openAs = ExternalFileFilters.DetermineOpenAs(decoder);

            // Log files are dropped silently when the user lacks the additional-results
            // permission, or in OnDemandForProsMode when they would open as an on-demand log.
            if (decoder.Type == DNADecoder.eTypes.LOG_FILE_ID)
            {
                if (!ActionProxy.IsAuthorized(eProgID.SHOW_ADDITIONAL_RESULTS) || (SharedEnvironment.OnDemandForProsMode && openAs == OpenAs.OpenAsOnDemandLog))
                {
                    return;
                }
            }

            if (IsAutomaticallyImportable(decoder, openAs))
            {
                // With CopyIntoProject the user picks one or more sheets or tables, and each
                // chosen decoder is opened as data.
                if (options.OpenImportableData == OpenImportableDataAction.CopyIntoProject)
                {
                    // The using block disposes the selector whether or not the user confirms.
                    using (SheetSelector ss = new SheetSelector(decoder))
                    {
                        ss.Multiselect = true;
                        if (ss.ShowDialog() == DialogResult.OK)
                        {
                            OpenElements(ss.DNADecoders, OpenAs.OpenAsData);
                        }
                    }
                }
                else
                {

                    // Any other OpenImportableData setting runs an import task instead.
                    ImportFromFile(decoder);
                }
            }
            else
            {
                // Just use the command
                App.Util.AddExistingItem(decoder, OpenAs.OpenAsData, true);
            }
        }

        /// <summary>
        /// Adds an existing code file to the project
        /// </summary>
        /// <param name="decoder">file to be added</param>
        /// <param name="bAutoOpen">if true the view of the added element is opened</param>
        internal Element AddExistingCode(DNADecoder decoder, bool bAutoOpen)
        {
            // Returns the new code task, or the existing one when the project allows only a single
            // instance, or null when there is no default PFD or the file is missing.
            Element element = null;

            if (decoder == null)
            {
                throw new System.ArgumentNullException("decoder");
            }

            // Add the element to the active process flow
            PFD parentElement = GetDefaultProcessFlow() as PFD;
            if (parentElement != null)
            {
                try
                {
                    // A missing file removes the decoder from the program file MRU and shows a
                    // message; element stays null, so nothing is added or saved to the MRU.
                    element = new CodeTask(decoder, parentElement.ID, project);
                }
                catch (System.IO.FileNotFoundException fnfe)
                {
                    this.programFileMru.Remove(decoder);
                    element = null;
                    string msg = resMessages.GetString("ElementFileMissing") + " " + fnfe.Message;
                    App.ShowErrorMessage(msg);
                }
                if (element != null)
                {
                    bool willReenable = false;
                    SubmitableElement submitableElement = element as SubmitableElement;
                    try
                    {
                        // BeginTask and EndTask bracket the add and the view opening, with
                        // willReenable recording whether EndTask is still owed.
                        submitableElement.BeginTask();
                        willReenable = true;

                        project.AddElement(submitableElement);

                        // Without bAutoOpen the task is added but its view is not opened.
                        if (bAutoOpen)
                        {
                            OpenElementView(submitableElement);
                        }
                    }
                    catch (ElementException eex)
                    {
                        // When the project already holds the single allowed instance, the new task
                        // is ended and disposed and the existing element is returned and shown
                        // instead.
                        if (eex.Type == ElementExceptionType.SingleInstanceElementAlreadyExists)
                        {
                            if (willReenable)
                            {
                                submitableElement.EndTask();
                                // Clearing the flag stops the finally block from calling EndTask a
                                // second time on the disposed task.
                                willReenable = false;
                            }
                            submitableElement.Dispose();
                            element = eex.EGElement;

                            if (eex.EGElement != null)
                            {
                                OpenElementView(eex.EGElement, false);
                            }
                        }
                        else
                        {
                            // For any other element error the file leaves the MRU and the
                            // exception is rethrown after the finally block ends the task.
                            programFileMru.Remove(decoder);
                            throw;
                        }
                    }
                    finally
                    {
                        if (willReenable)
                        {
                            submitableElement.EndTask();
                        }
                    }
                }
            }

            // A new or reused element puts the decoder into the MRU, which is saved to the user
            // profile at once.
            if (element != null)
            {
                programFileMru.Add(decoder);
                this.SaveProgramFileMRU();              // Save to user profile now.
            }

            return element;
        }

        /// <summary>
        /// Add a new code file to the project
        /// </summary>
        private void AddNewCode()
        {
            // Add the element to the active process flow
            PFD parentElement = GetDefaultProcessFlow() as PFD;
            // Without a default PFD no task is created.
            if (parentElement != null)
            {
                // get default name
                string taskName = project.GetDefaultTaskName(TaskType.Code);

                // The task gets the project's default name for code tasks and is placed in the
                // default flow.
                CodeTask element = new CodeTask(taskName, parentElement.ID);
                bool bWillReenable = false;

                try
                {
                    element.BeginTask();
                    bWillReenable = true;

                    project.AddElement(element);
                    OpenElementView(element);
                }
                catch (Exception ex)
                {
                    // Any failure is logged and shown as a warning instead of being thrown to the
                    // caller.
                    string msg = String.Format(SR.GetString("UnexpectedExceptionForEventLogFormatted"), ex.Message);
                    _logger.Error(msg);
                    EGMessageBox.Show(this, msg, null, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                finally
                {
                    if (bWillReenable)
                    {
                        // EndTask is owed only if BeginTask completed.
                        element.EndTask();
                    }
                }
            }
        }

        #endregion

        #region Conditional Processing
        private void OnAddCondition(object sender, EventArgs e)
        {
            AddCondition();
        }

        private void OnEditCondition(object sender, EventArgs e)
        {
            EditCondition();
        }

        private void OnRemoveCondition(object sender, EventArgs e)
        {
            RemoveCondition();
        }

        private void AddCondition()
        {
            // Conditions apply only when a default process flow exists.
            if (GetDefaultProcessFlow() != null)
            {
                SubmitableElement element = null;
                // A shortcut's referenced element carries the condition, so editing via a shortcut
                // edits the real task's decision.
                if (ActiveElement is ShortCutToElement)
                {
                    Element e = ((ShortCutToElement)ActiveElement).ReferenceElement;
                    element = e as SubmitableElement;
                }
                else
                {
                    element = ActiveElement as SubmitableElement;
                }
                if (element != null)
                {
                    // An empty array covers a new decision; otherwise the current members are
                    // copied so they can be compared with the edited list afterwards.
                    Element[] oldDecisionItems = new Element[] { };
                    Decision decision = project.DecisionManager.GetDecisionForElement(element);
                    if (decision == null)
                    {
                        // A newly created decision reaches the decision manager only if the dialog
                        // is confirmed.
                        decision = new Decision(project);
                    }
                    else
                    {
                        oldDecisionItems = new Element[decision.DecisionElementsList.Count];
                        decision.DecisionElementsList.CopyTo(oldDecisionItems);
                    }
                    ConditionalProcessingDlg dialog = new ConditionalProcessingDlg(decision, element);
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        if (!project.DecisionManager.Contains(dialog.Decision))
                        {
                            project.DecisionManager.Add(dialog.Decision);
                        }

                        //Tell all the elements in this decision that the EG icon should reflect their new condition
                        foreach (SubmitableElement submitableElement in dialog.Decision.DecisionElementsList)
                        {
                            // Each member and each of its shortcuts is told its condition changed
                            // so their icons are redrawn.
                            submitableElement.OnConditionChanged(new EventArgs());

                            if (submitableElement.ShortCutElements.Count > 0)
                            {
                                foreach (ShortCutToElement sc in submitableElement.ShortCutElements)
                                {
                                    ShortCutToTask	task = (ShortCutToTask)sc;
                                    task.OnConditionChanged(new EventArgs());
                                }
                            }
                        }

                        // Members that were in the decision before editing but are no longer in it
                        // are notified as well. Example: old {A, B}, new {B, C}: the first loop
                        // notifies B and C, and this loop notifies A.
                        foreach (Element oldDecision in oldDecisionItems)
                        {
                            SubmitableElement submitableElement = (SubmitableElement)oldDecision;
                            if (!dialog.Decision.DecisionElementsList.Contains(submitableElement))
                            {
                                submitableElement.OnConditionChanged(new EventArgs());

                                if (submitableElement.ShortCutElements.Count > 0)
                                {
                                    foreach (ShortCutToElement sc in submitableElement.ShortCutElements)
                                    {
                                        ShortCutToTask	task = (ShortCutToTask)sc;
                                        task.OnConditionChanged(new EventArgs());
                                    }
                                }
                            }
                        }
                    }
                    // The dialog is disposed whether or not it was confirmed.
                    dialog.Dispose();
                }
            }
        }

        private void EditCondition()
        {
            // Editing reuses AddCondition, which loads the element's existing decision when there
            // is one.
            AddCondition();
        }

        private void RemoveCondition()
        {
            if (GetDefaultProcessFlow() != null)
            {
                string msg1 = string.Format(SR.GetString("RemoveCondition"));
                string msg2 = SR.GetString("RemoveConditionText");
                // The user is asked before the active element is looked up, so the confirmation
                // appears even when there is nothing to remove.
                DialogResult result = EGMessageBox.Show(this, msg2, msg1, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result != DialogResult.Yes)
                    return;

                SubmitableElement element = null;
                if (ActiveElement is ShortCutToElement)
                {
                    Element e = ((ShortCutToElement)ActiveElement).ReferenceElement;
                    element = e as SubmitableElement;
                }
                else
                {
                    element = ActiveElement as SubmitableElement;
                }

                if (element != null)
                {
                    Decision decision = project.DecisionManager.GetDecisionForElement(element);
                    if (decision != null)
                    {
                        // Members are copied out before the decision is removed so they can still
                        // be notified afterwards.
                        List<Element> DecisionElementsList = decision.DecisionElementsList;
                        Element[] decisionItems = new Element [DecisionElementsList.Count];
                        DecisionElementsList.CopyTo(decisionItems);
                        project.DecisionManager.Remove(decision);

                        //Tell all the elements in the decision to repaint their icons
                        foreach (Element o in decisionItems)
                        {
                            SubmitableElement tmp = (SubmitableElement)o;
                            tmp.OnConditionChanged(new EventArgs());

                            if (tmp.ShortCutElements.Count > 0)
                            {
                                foreach (ShortCutToElement sc in tmp.ShortCutElements)
                                {
                                    ShortCutToTask	task = (ShortCutToTask)sc;
                                    task.OnConditionChanged(new EventArgs());
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the link's target task from its decision, but only when that decision's
        /// condition uses this link.
        /// </summary>
        internal void RemoveFromCondition(Link link)
        {
            if (GetDefaultProcessFlow() != null)
            {
                // The link's ToID names the task the condition controls.
                Element e = project.GetElement(link.ToID);
                if (e is SubmitableElement)
                {
                    Decision decision = project.DecisionManager.GetDecisionForElement(e);
                    if (decision != null && decision.ConditionByLink(link))
                    {
                        SubmitableElement submitableElement = e as SubmitableElement;
                        decision.RemoveElement(e);

                        // The task and each of its shortcuts are notified so their condition icons
                        // are redrawn.
                        submitableElement.OnConditionChanged(new EventArgs());

                        if (submitableElement.ShortCutElements.Count > 0)
                        {
                            foreach (ShortCutToElement sc in submitableElement.ShortCutElements)
                            {
                                ShortCutToTask	task = (ShortCutToTask)sc;
                                task.OnConditionChanged(new EventArgs());
                            }
                        }
                    }
                }
            }
        }
        #endregion

        internal Element AddExistingCube(DNADecoder cubeDecoder)
        {
            // Adds the cube with empty query view and metadata filter XML.
            return AddExistingCube(cubeDecoder, String.Empty, String.Empty);
        }

        /// <summary>
        /// Adds an existing cube element to the project
        /// </summary>
        /// <param name="cubeDecoder">cube to be added</param>
        internal Element AddExistingCube(DNADecoder cubeDecoder, string queryViewManagerXML, string metadataFilterXML)
        {
            Element element = null;

            // Add the element to the active process flow
            PFD parentElement = GetDefaultProcessFlow() as PFD;
            if (parentElement != null)
            {
                // The cube is named from its decoder and placed in the default PFD; with no PFD
                // nothing is added and null is returned.
                Cube cubeElement = new Cube(cubeDecoder.Name, cubeDecoder, metadataFilterXML, parentElement.ID);
                cubeElement.QueryViewManagerXML = queryViewManagerXML;

                project.AddElement(cubeElement);
                element = cubeElement;

            }
            return element;
        }

        internal Element AddExistingData(DNADecoder decoder, bool bFireOpenEvent)
        {
            // When the classic MVS data check returns true the data is not added and null is
            // returned.
            if (App.mainform.CheckAndWarnAboutClassicMVSData(decoder))
            {
                return null;
            }

            Element element = null;

            ContainerElement parentElement = GetDefaultProcessFlow();
            if (parentElement != null)
            {
                try
                {
                    // Metadata objects go through the SDS dataset path; everything else is wrapped
                    // in a Data element and added with the caller's open-event choice.
                    if (decoder.Type == DNADecoder.eTypes.METAOBJECT)
                    {
                        element = AddSDSOMDatasetToProject(decoder);
                    }
                    else
                    {
                        GARRETRA.EG.ProjectElements.Data data = new GARRETRA.EG.ProjectElements.Data(decoder);
                        element = project.AddData(data, bFireOpenEvent, parentElement.ID);
                    }
                }
                catch (ElementException ex)
                {
                    // Data already in the project is opened or selected according to
                    // AutoDisplayData, and null is returned even though an element exists.
                    if (ex.Type == ElementExceptionType.ElementAlreadyExists)
                    {
                        if (options.AutoDisplayData)
                        {
                            OpenElementView(ex.EGElement, false);
                        }
                        else
                        {
                            SelectElement(ex.EGElement);
                        }
                        return null;
                    }
                    else
                    {
                        // Other element errors are rethrown to the caller; the later catch clauses
                        // of this try do not handle them.
                        throw;
                    }
                }
                catch (GARRETRA.Shared.Exceptions.ObjectNotFoundException onfe)
                {
                    // A missing object and any other error are shown to the user, and element
                    // stays null.
                    EGMessageBox.Show(this, onfe.Message, appName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception e)
                {
                    EGMessageBox.Show(this, e.Message, appName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // Returns the added element, or null when nothing was added.
            return element;
        }
    }
}
