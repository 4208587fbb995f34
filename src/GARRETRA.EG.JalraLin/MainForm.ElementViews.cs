/*
 * Opens project elements in a workspace, either as one tab or as a group of tabs. OpenElementView
 * first maps the chosen element to what should be shown: a process flow, an external HTML/PDF/RTF
 * viewer, or the owning task for code, logs, results and output data. For a stored process, task
 * or export task it builds the group in a fixed order: inputs, program or code, log, conditional
 * log, output data, then ODS results sorted by type. It then picks which tab gets focus. Both
 * CreateViewPanel overloads give back panels: the element overload reuses an open or cached panel
 * or makes one whose view and toolbar load later through OnLoadElementView and OnLoadToolStrip,
 * and the view overload wraps a view that already exists. LastRefreshAssociatedElementName is
 * shared state: CaptureActiveTabBeforeRefresh writes it, and OpenElementView reads it and clears
 * it when called with fromCollector, so a refresh lands on the same tab.
 */
using GARRETRA.EG.Controls;
using GARRETRA.EG.Controls.EGProjectTreeView;
using GARRETRA.EG.Controls.StyleEditor;
using GARRETRA.EG.DataAccess.Credentials;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.Options;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.EG.ProjectElementViews;
using GARRETRA.EG.SDS.Dialogs;
using GARRETRA.EG.SDS.Model;
using StoredProcess = GARRETRA.EG.ProjectElements.StoredProcess;
using GARRETRA.EG.SDS.Model.Proxies;
using GARRETRA.EG.SDS.Util;
using GARRETRA.EG.SDS.Views;
using GARRETRA.EG.StoredProcessAuthoring;
using GARRETRA.EG.Utilities;
using GARRETRA.Shared;
using GARRETRA.Shared.AddIns;
using GARRETRA.Shared.FileSelectionDialogs;
using GARRETRA.Shared.MSOffice;
using GARRETRA.SharedPrompting;
using GARRETRA.SharedUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Soap;
using System.Web.Services;
using System.Windows.Forms;

namespace GARRETRA.EG.JalraLin
{
    public sealed partial class MainForm : Form
    {
        /// <summary>
        /// Returns true only when AddToContentArea added the panels. It returns false on a null
        /// element, on output data that no longer exists, when a dialog handles the element, or on
        /// an exception. The process-flow and external-viewer branches also return true.
        /// </summary>
        private bool OpenElementView(Element el, ContentPanel contentArea, bool fromCollector, Element subElementToFocus)
        {
            if (el == null)
                return false;

            // From here on, element may be swapped for a parent task or shortcut target, while el
            // keeps the element the caller passed. el is still used for the refresh-name
            // bookkeeping and for the single-panel group role.
            Element element = el;
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            bool rc = false;
            try
            {
                string activeTabID = string.Empty;
                string resultTitle = string.Empty;
                // Both F4 fields are cleared before any branch, so even the early returns below
                // leave them empty.
                m_LastElementOnF4 = null;
                m_LastBaseElementOnF4 = null;

                // Choosing the tab to focus. subElementToFocus wins. A CodeTask opened from the
                // collector with auto-display on gets an empty ID. Otherwise the last active
                // associated element is used, and a plain Task or StoredProcess gets an empty ID.
                // An empty ID lets the default result format pick a result tab later.
                activeTabID = element.ID;
                if (subElementToFocus != null)
                {
                    activeTabID = subElementToFocus.ID;
                }
                else if (element is CodeTask)
                {
                    if (fromCollector)
                    {
                        if (EGOptions.Instance.AutoDisplayGeneratedDataOrResults)
                        {
                            // With no subElementToFocus, activeTabID still equals element.ID here,
                            // so it is cleared and the result-format default further down picks
                            // the tab.
                            if (element.ID == activeTabID)
                            {
                                activeTabID = string.Empty;
                            }
                            // element is still el at this point, so this clears the refresh name
                            // when it points at the task itself rather than one of its tabs.
                            if (element.Label == el.LastRefreshAssociatedElementName)
                            {
                                el.LastRefreshAssociatedElementName = string.Empty;
                            }
                        }
                    }
                    else
                    {
                        activeTabID = element.ID;
                    }
                }
                else if (element.LastActiveAssociatedElementID.Length > 0)
                {
                    activeTabID = element.LastActiveAssociatedElementID;
                }
                else if (element.Type == ElementType.Task || element.Type == ElementType.StoredProcess)
                {
                    activeTabID = string.Empty;
                }

                if (element.Type == ElementType.ProcessFlow)
                {
                    // PFlow is custom and does not use a ContentArea
                    SelectElement(element);

                    ShowProcessFlow(contentArea);
                    // This return leaves rc false, so the finally block restores the cursor but
                    // skips the drop-down entry and the toolbar sync.
                    return true;
                }

                // An HTML, PDF or RTF result with a configured viewer opens in its own custom view
                // and never reaches a content area. When the viewer is Unspecified, the code falls
                // through and the result becomes a tab of its task below.
                if (element.Type == ElementType.ODSResult) // other types will be contained within a ContentArea
                {
                    switch (((ODSResult)element).ResultType)
                    {
                        case ODSResult.ODSResultTypes.HTML:
                            if (options.HtmlViewer != ViewerType.Unspecified)
                            {
                                // HTML's are custom and does not use a ContentArea
                                CreateHtmlElementView(element);
                                return true;
                            }
                            break;
                        case ODSResult.ODSResultTypes.PDF:
                            if (options.PdfViewer != ViewerType.Unspecified)
                            {
                                // PDF's are custom and does not use a ContentArea
                                CreatePdfElementView(element);
                                return true;
                            }
                            break;
                        case ODSResult.ODSResultTypes.RTF:
                            if (options.RtfViewer != Options.ViewerType.Unspecified)
                            {
                                // RTFs are custom and does not use a ContentArea
                                CreateRtfElementView(element);
                                return true;
                            }
                            break;
                    }
                }

                // Code, logs and results that belong to a stored process or task are opened as
                // that task's group, so clicking any of them shows the same set of tabs.
                if (element.Type == ElementType.Code || element.Type == ElementType.Log || element.Type == ElementType.ODSResult || element.Type == ElementType.ODSPackageResult)
                {
                    Element parent = element.GetParent();
                    if (parent != null)
                    {
                        if (parent.Type == ElementType.StoredProcess || parent.Type == ElementType.Task)
                        {
                            // if the element belongs to a task, use the task
                            element = parent;
                        }

                    }
                }
                else if (element is ShortCutToInfoMap)
                {
                    // With no children the shortcut itself is opened by the single-panel path.
                    IList<Element> childElements = project.GetChildren(element);
                    if (childElements.Count > 0)
                    {
                        // replace this element with the shortcut that points to the infomap
                        element = childElements[0];
                    }
                }
                else if (element is ShortCutToData && ((ShortCutToData)element).LeafType == ShortCutDataLeafType.Output)
                {
                    // The warning is shown and nothing is opened. rc stays false, so no drop-down
                    // entry is added either.
                    if (!((ShortCutToData)element).Exists)
                    {
                        //Bug #524572: Do not attempt to view the data if it does not exist
                        string Message = string.Format(SR.GetString("OutputDataDoesNotExistWarning.Format.Text"), element.Label);
                        string caption = string.Format(SR.GetString("AppName"), new object[] { });
                        EGMessageBox.Show(Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                        return false;
                    }

                    // Only the first parent is checked. If it is a task or stored process, the
                    // output opens inside the group of the task that produced it. Otherwise the
                    // shortcut opens alone.
                    IList<Element> parentList = element.GetParents();
                    if (parentList != null)
                    {
                        if (parentList.Count > 0)
                        {
                            Element el2 = parentList[0];
                            if (el2 != null)
                            {
                                if (el2.Type == ElementType.StoredProcess || el2.Type == ElementType.Task)
                                {
                                    // replace this element with the task that produces it
                                    element = el2;
                                }
                            }
                        }
                    }
                }


                // Panels are added to cvps in display order, and GroupRole tags each one as input,
                // log, conditional log, output or results.
                if (element.Type == ElementType.StoredProcess || element.Type == ElementType.Task || element.Type == ElementType.ExportTask)
                {
                    List<ContentViewPanel> cvps = new List<ContentViewPanel>();

                    // A task's parents are its inputs. A shortcut is resolved only to test the
                    // target's type; the tab itself is built on the shortcut.
                    foreach (Element childElement in element.GetParents())
                    {
                        Element realElement = childElement;
                        if (childElement.Type == ElementType.ShortCutToElement)
                        {
                            realElement = ((ShortCutToElement)childElement).ReferenceElement;
                        }
                        if (realElement != null && (realElement.Type == ElementType.Data || realElement.Type == ElementType.ODSPackageResult || realElement.Type == ElementType.InformationMap))
                        {
                            ContentViewPanel inputPanel = CreateViewPanel(childElement, _MenuText("TabView.InputData"));
                            if (inputPanel != null)
                            {
                                inputPanel.GroupRole = ContentGroupRole.INPUTDATA;
                                cvps.Add(inputPanel);
                                // When the refresh name matches this input, the name and
                                // activeTabID are cleared. The collector match in the focus loop
                                // then finds nothing, so the last panel or the result-format
                                // default decides focus.
                                if (fromCollector)
                                {
                                    if (el.LastRefreshAssociatedElementName == childElement.Label)
                                    {
                                        el.LastRefreshAssociatedElementName = string.Empty;
                                        activeTabID = string.Empty;
                                    }
                                }
                            }
                        }
                    }

                    // At this point cvps holds only input panels. The check further down opens the
                    // group only if at least one panel beyond the inputs was added. Otherwise
                    // control falls to the single-panel path.
                    int countOfInputAndOutput = cvps.Count;

                    SubmitableElement prog = element as SubmitableElement;
                    if (prog != null)
                    {
                        ContentViewPanel codeViewPanel = null;
                        // The read-only flag is set on the task itself and also picks the tab
                        // title: read-only takes priority over modified, and modified over the
                        // plain title.
                        if (prog.TypeOfTask == TaskType.Code) // don't show code panel for custom tasks
                        {
                            // we want it to be editable
                            CodeTask codeTask = (CodeTask)prog;

                            bool isReadonly = !ActionProxy.IsAuthorized(eProgID.RunProg);
                            codeTask.IsReadOnly = isReadonly;

                            string programTitle = _MenuText("TabView.Program");

                            if (isReadonly)
                            {
                                programTitle = _MenuText("TabView.ReadOnlyProgram");
                            }
                            else if (prog.IsViewDirty)
                            {
                                programTitle = _MenuText("TabView.ProgramModified");
                            }
                            codeViewPanel = CreateViewPanel(prog, programTitle);
                        }
                        else if (prog.TypeOfTask != TaskType.Export)
                        {
                            // Non-code, non-export tasks show their generated code instead. If
                            // GetCode yields null, CreateViewPanel returns null and no code tab
                            // appears.
                            Element code = project.GetCode(prog);
                            codeViewPanel = CreateViewPanel(code, _MenuText("TabView.Code"));
                        }
                        if (codeViewPanel != null)
                        {
                            codeViewPanel.GroupRole = ContentGroupRole.INPUTDATA;  // Intentional, we are being inconsistent about code's group role.  But its what we show to the user
                            cvps.Add(codeViewPanel);
                        }
                    }


                    // Log and conditional log may not exist; CreateViewPanel returns null for a
                    // null element, so those tabs are simply omitted.
                    Element log = project.GetLog(element as IRunnable);
                    ContentViewPanel logViewPanel = CreateViewPanel(log, _MenuText("TabView.Log"));
                    if (logViewPanel != null)
                    {
                        logViewPanel.GroupRole = ContentGroupRole.LOG;
                        cvps.Add(logViewPanel);
                        // Prime the "last refresh element name" so that PreserveLastActiveView will know to preserve it.
                        // Cleared in CaptureActiveTabBeforeRefresh
                        if (fromCollector && el is SubmitableElement && ((SubmitableElement)el).HasSubmitError)
                        {
                            el.LastRefreshAssociatedElementName = log.Label;
                        }
                    }

                    Element clog = project.GetConditionalLog(element as IRunnable);
                    ContentViewPanel clogViewPanel = CreateViewPanel(clog, _MenuText("TabView.ConditionalLog"));
                    if (clogViewPanel != null)
                    {
                        clogViewPanel.GroupRole = ContentGroupRole.CONDITIONALLOG;
                        cvps.Add(clogViewPanel);
                    }


                    if (prog != null && !(prog is ExportTask))
                    {
                        // Output paths are looked up in the project, and only those that resolve
                        // to a ShortCutToData get a tab. An exception on one output is swallowed
                        // so the remaining outputs are still added.
                        ArrayList outputDataPaths = prog.OutputDataList;
                        foreach (string outputDataPath in outputDataPaths)
                        {
                            ShortCutToData shortcut = project.GetElement(outputDataPath) as ShortCutToData;
                            try
                            {
                                if (shortcut != null)
                                {
                                    ContentViewPanel outputDataPanel = CreateViewPanel(shortcut, _MenuText("TabView.OutputData"));
                                    if (outputDataPanel != null)
                                    {
                                        outputDataPanel.GroupRole = ContentGroupRole.OUTPUTDATA;
                                        cvps.Add(outputDataPanel);
                                    }
                                }
                            }
                            catch
                            {
                            }

                        }

                    }
                    else if (element is StoredProcess)
                    {
                        // Stored processes hold output elements directly, and only shortcuts whose
                        // data still exists get a tab.
                        foreach (Element outputData in ((StoredProcess)element).OutputDataList)
                        {
                            try
                            {
                                ShortCutToData sc = outputData as ShortCutToData;
                                if (sc != null && sc.Exists)
                                {
                                    ContentViewPanel outputDataPanel = CreateViewPanel(outputData, _MenuText("TabView.OutputData"));
                                    if (outputDataPanel != null)
                                    {
                                        outputDataPanel.GroupRole = ContentGroupRole.OUTPUTDATA;
                                        cvps.Add(outputDataPanel);
                                    }
                                }
                            }
                            catch { }
                        }
                    }

                    // tmp gathers the task's children that count as results: every ODSResult, plus
                    // element shortcuts when the task is an ExportTask.
                    List<ContentViewPanel> tmpCvps = new List<ContentViewPanel>();
                    ArrayList tmp = new ArrayList();

                    // get the list of results
                    IList<Element> resultList = project.GetChildren(element);
                    foreach (Element resultElement in resultList)
                    {
                        if (resultElement is ODSResult)
                        {
                            tmp.Add(resultElement);
                        }
                        else if (element is ExportTask)
                        {
                            if (resultElement.Type == ElementType.ShortCutToElement)
                            {
                                tmp.Add(resultElement);
                            }
                        }
                    }

                    // get the results from the list
                    foreach (Element resultElement in tmp)
                    {
                        // The generic title is reset on every pass. Type-specific titles, and the
                        // switch of the default tab to the preferred format, happen only with more
                        // than one result. Example: HTML and LST results, DefaultResultFormat LST
                        // and an empty activeTabID give activeTabID the LST result's ID.
                        resultTitle = _MenuText("TabView.Results");
                        if (tmp.Count > 1)
                        {
                            // only need to do this when we have more than 1 of these
                            ODSResult result = resultElement as ODSResult;
                            if (result != null)
                            {
                                switch (result.ResultType)
                                {
                                    case ODSResult.ODSResultTypes.HTML:

                                        resultTitle = _MenuText("TabView.Results.HTML");
                                        if (activeTabID.Length == 0 && options.DefaultResultFormat == ODSResultTypes.HTML)
                                        {
                                            activeTabID = result.ID;
                                        }
                                        break;
                                    case ODSResult.ODSResultTypes.LST:
                                        resultTitle = _MenuText("TabView.Results.Listing");
                                        if (activeTabID.Length == 0 && options.DefaultResultFormat == ODSResultTypes.LST)
                                        {
                                            activeTabID = result.ID;
                                        }
                                        break;
                                    case ODSResult.ODSResultTypes.PDF:
                                        resultTitle = _MenuText("TabView.Results.PDF");
                                        if (activeTabID.Length == 0 && options.DefaultResultFormat == ODSResultTypes.PDF)
                                        {
                                            activeTabID = result.ID;
                                        }
                                        break;
                                    case ODSResult.ODSResultTypes.RTF:
                                        resultTitle = _MenuText("TabView.Results.RTF");
                                        if (activeTabID.Length == 0 && options.DefaultResultFormat == ODSResultTypes.RTF)
                                        {
                                            activeTabID = result.ID;
                                        }
                                        break;
                                    case ODSResult.ODSResultTypes.ODSPackage:
                                        resultTitle = _MenuText("TabView.Results.GarretraReport");
                                        if (activeTabID.Length == 0 && options.DefaultResultFormat == ODSResultTypes.ODSPackage)
                                        {
                                            activeTabID = result.ID;
                                        }
                                        break;
                                }
                            }
                        }


                        // Each result panel is built whether or not its title was refined.
                        ContentViewPanel panel = CreateViewPanel(resultElement, resultTitle);

                        if (panel != null)
                        {
                            panel.GroupRole = ContentGroupRole.ODSRESULTS;
                            tmpCvps.Add(panel);
                        }
                    }

                    if (tmpCvps.Count > 0)
                    {
                        // sort the panels by output type before we add them
                        // that way every workspace has the same sorted panels
                        tmpCvps.Sort(new Comparison<ContentViewPanel>(CompareContentViewPanelsByResultType));
                        foreach (ContentViewPanel cvp in tmpCvps)
                        {
                            cvps.Add(cvp);
                        }
                    }

                    // Focus defaults to the last panel. From the collector, a label match with the
                    // refresh name wins at once and clears it; otherwise the last panel whose
                    // element ID equals activeTabID is used. Example: [input, program, log, HTML]
                    // with an empty activeTabID focuses index 3.
                    if (cvps.Count > countOfInputAndOutput)
                    {
                        int i_viewPanelToFocus = cvps.Count - 1;
                        for (int i = 0; i < cvps.Count; i++)
                        {
                            ContentViewPanel listViewPanel = cvps[i];
                            if (fromCollector)
                            {
                                if (listViewPanel.Element != null && listViewPanel.Element.Label == el.LastRefreshAssociatedElementName)
                                {
                                    i_viewPanelToFocus = i;
                                    el.LastRefreshAssociatedElementName = string.Empty;
                                    break;
                                }
                            }
                            if (listViewPanel.Element != null && listViewPanel.Element.ID == activeTabID)
                            {
                                // focus on requested element tab for better UX
                                i_viewPanelToFocus = i;
                            }
                        }
                        rc = AddToContentArea(contentArea, cvps, element, i_viewPanelToFocus);
                        return rc;
                    }
                }

                // Single vp non-special case
                if (!ShowDialogForElement(element))
                {
                    // When ShowDialogForElement handles the element, nothing is added and rc stays
                    // false.
                    ContentViewPanel vp = CreateViewPanel(element, element.Label);
                    if (vp != null)
                    {
                        // The group role follows the original el, with a shortcut resolved to its
                        // target, so data and information maps are tagged as input even when
                        // opened alone.
                        ElementType elementType = el.Type;
                        if (elementType == ElementType.ShortCutToElement)
                        {
                            elementType = ((ShortCutToElement)el).ReferenceElement.Type;
                        }
                        switch (elementType)
                        {
                            case ElementType.Data:
                            case ElementType.InformationMap:
                                vp.GroupRole = ContentGroupRole.INPUTDATA;  // Intentional...we are being inconsistent with the group role for these two element types.
                                break;
                            default:
                                vp.GroupRole = ContentGroupRole.UNKNOWN;
                                break;
                        }
                        rc = AddToContentArea(contentArea, vp, element);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and shown to the user. rc remains false, so the finally
                // block skips the drop-down entry.
                _logger.Error(@"OpenElementView() - Error.", e);
                App.ShowErrorMessage(this, e.Message);
            }
            finally
            {
                // After success, the element is added to the content drop-down. The toolbar is
                // then synced with the first content panel that holds focus, using the focused
                // view's element, which may be a sub-panel's element rather than the one opened.
                if (rc)
                {
                    AddToContentDropDown(element);
                    //Refresh the toolstrip buttons
                    foreach (ContentPanel cp in MainForm.AllContentPanels)
                    {
                        if (cp.ContainsFocus)
                        {
                            ElementView ev = cp.ControlWithFocus as ElementView;
                            if (ev != null)
                            {
                                // Focus might actually be on a sub-panel such as a data filter panel, etc.
                                element = ev.Element;
                            }
                            _SyncWithActiveElementView(ev);

                            if (element.Type == ElementType.ProcessFlow)
                            {
                                contentArea.HeaderText = element.Label;
                            }
                            break;
                        }
                    }
                }
                Cursor.Current = oldCursor;
            }

            return rc;
        }


        /// <summary>
        /// Stores the label of the active tab in the first content panel whose base element is e. A
        /// later OpenElementView call with fromCollector uses that label to refocus the same tab
        /// and then clears it.
        /// </summary>
        private void CaptureActiveTabBeforeRefresh(Element e)
        {
            foreach (ContentPanel cp in MainForm.AllContentPanels)
            {
                if ((cp.BaseElement == e) && (cp.ActiveViewPanel.Element != null))
                {
                    e.LastRefreshAssociatedElementName = cp.ActiveViewPanel.Element.Label;
                    break;
                }
            }
        }


        /// <summary>
        /// Compares ContentViewPanels by their ODSResult types
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private static int CompareContentViewPanelsByResultType(ContentViewPanel x, ContentViewPanel y)
        {
            // Panels that are not ODS results compare as equal. Otherwise the result is the
            // difference of the underlying enum values, y minus x, so the type with the larger
            // value sorts first.
            ODSResult xOds = x.Element as ODSResult;
            ODSResult yOds = y.Element as ODSResult;

            if (xOds == null || yOds == null)
                return 0;

            return (int)yOds.ResultType - (int)xOds.ResultType;
        }



        /// <summary>
        /// This returns a ContentViewPanel that is suitable for use within a ContentArea.  This method
        /// returns null if the element could not be converted to a ContentViewPanel. The
        /// ContentArea container will display VisiblePanels as tabs on a task block.
        /// </summary>
        /// <param name="element">Element supporting an ElementView</param>
        /// <param name="title">Tab title</param>
        /// <returns></returns>
        private ContentViewPanel CreateViewPanel(Element element, string title)
        {
            //Only really expected to be null when title is null (or empty string)
            if (element == null)
                return null;

            //Check if we've already got one cached - not necessarily loaded, necessaryily docked or visible
            ContentViewPanel viewPanel = FindElementViewEx(element);
            // An existing panel for the element is reused and only relabelled, so opening a task
            // again does not duplicate its tabs.
            if (viewPanel != null)
            {
                viewPanel.Label = title;
                return viewPanel;
            }

            //Check if we've already got one cached - not necessarily loaded, necessaryily docked or visible
            viewPanel = FindElementInCache(element, true);
            // A cached panel for a ShortCutToData is reused only if it already holds a DataView.
            // Otherwise a new panel is built below.
            if (viewPanel != null)
            {
                if (!(element is ShortCutToData) || viewPanel.ElementView is DataView)
                {
                    viewPanel.Label = title;
                    return viewPanel;
                }
            }

            // A null or empty title falls back to the element's label.
            string explicitTitle = title;
            if (explicitTitle == null || explicitTitle.Length == 0)
            {
                explicitTitle = element.Label;
            }

            // The new panel has no view yet; its view and toolbar are built on demand when it
            // raises LoadElementView and LoadToolStrip.
            ContentViewPanel newvp = new ContentViewPanel(element, explicitTitle, element.IconSmall);
            newvp.LoadElementView += OnLoadElementView;
            newvp.LoadToolStrip += OnLoadToolStrip;
            newvp.ElementActivated += OnElementActivated;
            newvp.Closed += OnContentViewPanelClosed;
            newvp.RefreshContextualMenus += OnContentViewPanelRefreshContextualMenus;
            return newvp;

        }


        /// <summary>
        /// This returns a ContentViewPanel (typically backed by a DocumentGroup) that is not
        /// yet associated with an Element.  The tab title is unknown until the
        /// Element has been arrived at. When the Element is non-null, the tab title will be discerned
        /// from that Element.
        /// </summary>
        /// <param name="eView">Element view for which we want to create a view panel.  Must not be null</param>
        /// <returns>
        /// null if eView is null
        /// </returns>
        private ContentViewPanel CreateViewPanel(ElementView eView)
        {
            // The view is embedded as a child control (not top-level, no border) and its toolbar
            // is built right away. Unlike the element overload, there is no lazy-load handler
            // because the view already exists. eView.Element must be non-null.
            if (eView != null)
            {
                ToolStrip tStrip = CreateToolStripForElement(eView.Element);

                eView.TopLevel = false;
                eView.FormBorderStyle = FormBorderStyle.None;
                eView.Closed += OnElementViewClosed;
                eView.ElementViewEvent += OnElementViewEvent;
                eView.ElementViewGotFocus += OnChildWindowActivated;
                eView.Enter += HandleElementViewEnter;

                ContentViewPanel panel = new ContentViewPanel(eView, tStrip, eView.ElementLabel, eView.Element.IconSmall);

                panel.ElementActivated += OnElementActivated;
                panel.Closed += OnContentViewPanelClosed;
                return panel;
            }
            return null;
        }


        /// <summary>
        /// The shortcut is resolved only to test disposal: a disposed target stops the load with no
        /// view. A null target continues so the user is told about the broken shortcut. The view
        /// itself is created from the panel's own element, the shortcut included.
        /// </summary>
        private void OnLoadElementView(object sender, EventArgs e)
        {
            ContentViewPanel contentViewPanel = sender as ContentViewPanel;
            if (contentViewPanel != null)
            {
                Element el = contentViewPanel.Element;
                ShortCutToElement shortcutElement = contentViewPanel.Element as ShortCutToElement;
                if (shortcutElement != null)
                {
                    el = shortcutElement.ReferenceElement;
                }
                // A dangling shortcut (null) goes on, to tell the user
                if (el != null && el.IsDisposed)
                {
                    return;
                }
                ElementView elementView = CreateViewForElement(contentViewPanel.Element);
                if (elementView != null)
                {
                    contentViewPanel.AssignElementView(elementView);
                }
                else
                {
                    // When no view could be made, the panel is removed from the first content
                    // panel only.
                    foreach (ContentPanel cp in MainForm.AllContentPanels)
                    {
                        cp.RemoveViewPanel(contentViewPanel);
                        break; //every cp contains this element, so break after the first iteration
                    }
                }
            }
        }
        /// <summary>
        /// Builds the toolbar for a lazily created panel; if none is produced, the panel keeps
        /// whatever it had.
        /// </summary>
        private void OnLoadToolStrip(object sender, EventArgs e)
        {
            ContentViewPanel contentViewPanel = sender as ContentViewPanel;
            if (contentViewPanel != null)
            {
                ToolStrip tStrip = CreateToolStripForElement(contentViewPanel.Element);
                if (tStrip != null)
                {
                    contentViewPanel.AssignToolStrip(tStrip);
                }
            }
        }


        /// <summary>
        /// A panel that is both cached and visible has its toolbar recreated twice, once in each
        /// loop.
        /// </summary>
        private void RecreateContextualToolStrips(bool dataOnly)
        {
            foreach (ContentViewPanel cvp in m_CachedViewPanels)
            {
                cvp.RecreateMainToolStrip(dataOnly);
            }
            foreach (ContentPanel contentPanel in MainForm.AllContentPanels)
            {
                foreach (ContentViewPanel cvp in contentPanel.VisiblePanels)
                {
                    cvp.RecreateMainToolStrip(dataOnly);
                }
            }
        }


        /// <summary>
        /// The paste button is refreshed even when the sender has no element and ActiveElement is
        /// left unchanged.
        /// </summary>
        private void OnElementActivated(object sender, EventArgs e)
        {
            ContentViewPanel viewPanel = sender as ContentViewPanel;
            if (viewPanel != null && viewPanel.Element != null)
            {
                ActiveElement = viewPanel.Element;
            }
            _UpdatePasteButton();
        }
        private void OnContentViewPanelClosed(object sender, FormClosedEventArgs e)
        {
            //we should remove the contentViewPanel from m_CachedViewPanels here, just in order to keep the cache in
            //sync with the UI.
            ContentViewPanel viewPanel = sender as ContentViewPanel;
            FindElementInCache(viewPanel.Element, true);
        }

        /// <summary>
        /// Refreshes the context-sensitive Connect and Select Server state whenever a panel asks
        /// for its menus to be refreshed.
        /// </summary>
        private void OnContentViewPanelRefreshContextualMenus(object sender, EventArgs e)
        {
            UpdateContextSensitiveConnect();
            UpdateContextSensitiveSelectServer();
        }

        /// <summary>
        /// Previews into the currently selected workspace.
        /// </summary>
        private void OnElementPreview(Element e)
        {
            OnElementPreview(e, SelectedWorkspace);
        }

        /// <summary>
        /// rc starts true, so the finally block also records and selects the element when it was
        /// already open or is not a data set. Example: an element whose view is already open gets
        /// focus, is added to the drop-down and is selected, with no new tab.
        /// </summary>
        private void OnElementPreview(Element e, ContentPanel contentArea)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            Cursor oldCursor = Cursor.Current;
            bool rc = true;
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                // see if the data is already open
                ContentViewPanel vp = FindElementViewEx(e);
                if (vp != null)
                {
                    vp.Focus();
                    return;
                }

                // see if it's a dataset, the 'preview' will create an HTML
                // file using ODS
                if (e.Type == ElementType.Data)
                {
                    // The view is built in full here and wrapped by the view-based overload, not
                    // loaded lazily.
                    ElementView elementView = new BrowserView(e);

                    ContentViewPanel viewPanel = CreateViewPanel(elementView);
                    if (viewPanel != null)
                    {
                        rc = AddToContentArea(contentArea, viewPanel, e);
                    }
                }

            }
            finally
            {
                if (rc == true)
                {
                    AddToContentDropDown(e);
                    this.SelectElement(e);
                }

                Cursor.Current = oldCursor;
            }
        }
    }
}
