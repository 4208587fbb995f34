/*
 * Builds the contextual ToolStrip shown above a content view in the main form, choosing its
 * buttons by element type and by which actions ActionProxy authorizes for the user.
 * CreateToolStripForElement resolves a shortcut to its referenced type and hands off to a per-type
 * builder. Each builder starts from _CreateBasicToolstrip, which tags the strip with the element
 * and routes every item click to OnToolStripItemClicked, then appends buttons and separators in a
 * fixed order. Export rights use a specific action when it is defined and otherwise fall back to a
 * generic file action. Report strips keep their normal/page view buttons in step with the view
 * through OnGarretraReportPageViewChanged, and two helpers gather OLAP table panels and test
 * whether two code tasks are linked.
 */
using System;
using System.Text;
using System.Drawing;
using System.Web;

using System.Windows;

// System.Windows.Forms.Clipboard and System.Windows.Clipboard conflict, so we'll
// explicitly set the alias
using Clipboard = System.Windows.Forms.Clipboard;

using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using GARRETRA.EG.Controls;
using GARRETRA.EG.Options;
using GARRETRA.EG.Utilities;
using GARRETRA.EG.InstallInfo;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.SDS.Dialogs;
using GARRETRA.EG.SDS.Model;
using GARRETRA.EG.SDS.Model.Proxies;
using GARRETRA.EG.SDS.Util;
using GARRETRA.EG.SDS.Views;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.EG.ProjectElementViews;
using GARRETRA.EG.StoredProcessAuthoring;
using GARRETRA.Shared.FileSelectionDialogs;
using log4net;

namespace GARRETRA.EG.JalraLin
{
    public sealed partial class MainForm : Form
    {
        #region Private Members
        /// <summary>
        /// Gathers OLAP table panels from two sources: first the cached view panels, then the
        /// currently open element views. Panels whose Element is null are skipped in both loops.
        /// Cached panels come before open ones in the returned list.
        /// </summary>
        private List<ContentViewPanel> GetAllOlapViews()
        {
            List<ContentViewPanel> list = new List<ContentViewPanel>();
            foreach (ContentViewPanel panel in m_CachedViewPanels)
                if (panel.Element != null && panel.Element.Type == ElementType.OlapTable)
                    list.Add(panel);
            List<ContentViewPanel> openList = GetAllOpenElementViews();
            foreach (ContentViewPanel panel in openList)
            {
                if (panel.Element != null && panel.Element.Type == ElementType.OlapTable)
                    list.Add(panel);
            }
            return list;
        }

        /// <summary>
        /// Two elements count as linked programs only when both are CodeTask instances, neither is
        /// disposed, neither is Embedded, and project.CompareDecoderFullPaths returns true for
        /// their Decoder values. Any other combination returns false, including a pair where only
        /// one element is a CodeTask.
        /// </summary>
        private bool ElementsAreLinkedPrograms(Element e1, Element e2)
        {
            if ((e1 is CodeTask) && (e2 is CodeTask))
            {
                CodeTask ct1 = e1 as CodeTask;
                CodeTask ct2 = e2 as CodeTask;
                // The disposed check comes first, so Embedded and Decoder are never read on a
                // disposed task.
                if (ct1.IsDisposed || ct2.IsDisposed)
                    return false;
                if (!ct1.Embedded && !ct2.Embedded && project.CompareDecoderFullPaths(ct1.Decoder, ct2.Decoder))
                    return true;
            }
            return false;
        }
        #endregion
        #region ToolStrip Methods
        /// <summary>
        /// Creates the empty strip that every builder in this file starts from. Tag holds the
        /// element the strip acts on, and it is null for the process flow strip. The handler is
        /// attached to the strip itself, so buttons added later by the callers also report their
        /// clicks through OnToolStripItemClicked.
        /// </summary>
        private ToolStrip _CreateBasicToolstrip(Element baseElement)
        {
            ToolStrip tsMainToolStrip = new ToolStrip();
            tsMainToolStrip.BackColor = Color.Transparent;
            tsMainToolStrip.Dock = DockStyle.Top;
            // The borderless renderer, transparent background and hidden grip make the strip look
            // like part of the view rather than a movable toolbar.
            tsMainToolStrip.Renderer = new BorderlessToolstripRenderer(new EGMenuColorTable());
            tsMainToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            tsMainToolStrip.Tag = baseElement;
            tsMainToolStrip.ItemClicked += new ToolStripItemClickedEventHandler(OnToolStripItemClicked);

            return tsMainToolStrip;
        }

        /// <summary>
        /// The process flow strip has no base element, so its Tag stays null. The run, stop and
        /// export buttons come first, then zoom, project log and properties, each group split by a
        /// separator.
        /// </summary>
        private ToolStrip CreateToolStripForProcessFlow()
        {
            ToolStrip tsProcessFlowToolStrip = this._CreateBasicToolstrip(null);
            
            tsProcessFlowToolStrip.Items.Add(this._CreateContextualRunProcessFlowButton());
          
            tsProcessFlowToolStrip.Items.Add(this._CreateContextualStopButton(null));
            tsProcessFlowToolStrip.Items.Add(this._Separator);
            tsProcessFlowToolStrip.Items.Add(this._CreateContextualProcessFlowExportButton());
            
            // The schedule button is added only when project scheduling is authorized. When it is
            // absent, export is the last item before the separator.
            if (ActionProxy.IsAuthorized(eProgID.ActionProjectScheduling))
            {
                tsProcessFlowToolStrip.Items.Add(this._CreateContextualScheduleButton());
            }

            tsProcessFlowToolStrip.Items.Add(this._Separator);
            tsProcessFlowToolStrip.Items.Add(this._CreateContextualZoomButton());
            tsProcessFlowToolStrip.Items.Add(this._Separator);
            tsProcessFlowToolStrip.Items.Add(this._CreateContextualProjectLogButton());
            tsProcessFlowToolStrip.Items.Add(this._Separator);
            tsProcessFlowToolStrip.Items.Add(this._CreateContextualProcessFlowPropertiesButton());

            return tsProcessFlowToolStrip;
        }

        /// <summary>
        /// Returns null for a null element and for any type without a case, including a Task that
        /// is not a CodeTask. A shortcut is resolved to its referenced element's type for choosing
        /// the builder, but the shortcut itself is still passed on. For that reason the report and
        /// document builders unwrap it again themselves.
        /// </summary>
        private ToolStrip CreateToolStripForElement(Element el)
        {
            if (el == null)
                return null;
            ElementType t = el.Type;
            // Example: a shortcut whose ReferenceElement is a Document selects
            // _CreateToolStripForDocument, which receives the shortcut and unwraps it.
            if (t == ElementType.ShortCutToElement)
                t = ((ShortCutToElement)el).ReferenceElement.Type;

            switch (t)
            {
                case ElementType.ODSResult:
                    return this._CreateToolStripForOdsResults(el);
                case ElementType.Data:
                case ElementType.StandardTableDef:
                    return this._CreateToolStripForData(el);
                case ElementType.Code:
                case ElementType.Log:
                    return this._CreateToolStripForCode(el);
                case ElementType.ProjectLog:
                    return this._CreateToolStripForProjectLog(el);
                case ElementType.Task:
                    // Only code tasks get a strip. Other tasks break out of the switch and fall
                    // through to return null.
                    if (el is CodeTask)
                        return this._CreateToolStripForCodeTask(el);
                    break;
                case ElementType.GARRETRAReportModel:
                case ElementType.GARRETRAReport:
                case ElementType.ReportBuilderElement:
                case ElementType.DataExplorationSL:
                    return this._CreateToolStripForGARRETRAReport(el);
                case ElementType.Document:
                    return this._CreateToolStripForDocument(el);
                case ElementType.ExternalFile:
                    return this._CreateToolStripForExternalFile(el);
                case ElementType.Note:
                    return this._CreateToolStripForNote(el);
            }

            return null;
        }

        /// <summary>
        /// Strip for output results: refresh, optional modify, export, send-to, optional create and
        /// publish, then properties.
        /// </summary>
        private ToolStrip _CreateToolStripForOdsResults(Element el)
        {
            ToolStrip retVal = this._CreateBasicToolstrip(el);
            retVal.Items.Add(this._CreateContextualRefreshButton(el));

            // Modify opens the task, stored process or program that made the result
            if (el.GetParent() != null)
            {
                // Modify is added only when the result has a parent element. A result with no
                // parent gets no modify button.
                retVal.Items.Add(this._CreateContextualModifyElementButton(el));
            }

            retVal.Items.Add(this._Separator);
            // Export is shown when either plain export or export-results is authorized.
            if (ActionProxy.IsAuthorized(eProgID.FileActionExport) || ActionProxy.IsAuthorized(eProgID.FileActionExportResults))
            {
                retVal.Items.Add(this._CreateContextualExportButton(el));
            }
            retVal.Items.Add(this._CreateContextualSendToButton(el));

            // Create is offered only for an ODSResult whose CanCreateReport is true. Even then it
            // is added only if the builder returns an item.
            if (el is ODSResult && ((ODSResult)el).CanCreateReport)            
            {
                ToolStripItem createbutton = this._CreateContextualCreateButton(el);
                if (createbutton != null)
                {
                    retVal.Items.Add(createbutton);
                }
            }

            if (ActionProxy.IsAuthorized(eProgID.ActionMetadataPublish))
            {
                ToolStripItem ti = this._CreateContextualPublishButton(el);
                // Publish stays visible to authorized users but is disabled while no metadata
                // provider is connected. The enabled state is read once, when the strip is built.
                ti.Enabled = MetadataHelper.IsActiveProviderConnected;
                retVal.Items.Add(ti);
            }

            retVal.Items.Add(this._Separator);
            retVal.Items.Add(this._CreateContextualPropertiesButton(el));

            return retVal;
        }

        /// <summary>
        /// Strip for data and table-definition elements. Several items get a Name (REFRESH, MODIFY,
        /// FIRSTSEPARATOR) so they can be found by name on the built strip.
        /// </summary>
        private ToolStrip _CreateToolStripForData(Element el)
        {
            bool bTableInProgram = false;
            ToolStrip ts = this._CreateBasicToolstrip(el);

            // The refresh item is shown as an image only, with its text moved into the tooltip.
            ToolStripItem transaction = this._CreateContextualRefreshButton(el);
            transaction.Name = "REFRESH";
            transaction.ToolTipText = _MenuText("Contextual.Tooltip.Refresh");
            transaction.DisplayStyle = ToolStripItemDisplayStyle.Image;
            ts.Items.Add(transaction);

            // Modify is withheld when any parent is a CodeTask, meaning the table belongs to a
            // program. The loop stops at the first such parent.
            IList<Element> parentElements = el.GetParents();
            foreach (Element parentElement in parentElements)
            {
                if (parentElement is CodeTask)
                {
                    bTableInProgram = true;
                    break;
                }
            }
            if (!bTableInProgram)
            {
                ToolStripItem modify = this._CreateContextualModifyElementButton(el);
                modify.Name = "MODIFY";
                ts.Items.Add(modify);
            }
            ToolStripSeparator ts1 = this._Separator;
            ts1.Name = "FIRSTSEPARATOR";
            ts.Items.Add(ts1);
            ts.Items.Add(this._CreateContextualFilterSortButton(el));
            if (ActionProxy.IsAuthorized(eProgID.ActionDataQuery))
            {
                ts.Items.Add(this._CreateContextualQueryBuilderButton(el));
            }
            ts.Items.Add(this._Separator);

            // Each of the data, describe, graph and analyze buttons is added only when it is a
            // ToolStripDropDownButton with at least one entry. The trailing separator is added
            // only if at least one of them made it in. Example: if all four have empty drop-downs,
            // the next item after the previous separator is export, with no doubled separator.
            bool shouldAddSeparator = false;
            ToolStripItem tsibutton = this._CreateContextualDataButton(el);
            if (tsibutton is ToolStripDropDownButton && ((ToolStripDropDownButton)tsibutton).DropDownItems.Count > 0)
            {
                ts.Items.Add(tsibutton);
                shouldAddSeparator = true;
            }

            tsibutton = this._CreateContextualDescribeButton(el);
            if (tsibutton is ToolStripDropDownButton && ((ToolStripDropDownButton)tsibutton).DropDownItems.Count > 0)
            {
                ts.Items.Add(tsibutton);
                shouldAddSeparator = true;
            }

            tsibutton = this._CreateContextualGraphButton(el);
            if (tsibutton is ToolStripDropDownButton && ((ToolStripDropDownButton)tsibutton).DropDownItems.Count > 0)
            {
                ts.Items.Add(tsibutton);
                shouldAddSeparator = true;
            }

            tsibutton = this._CreateContextualAnalyzeButton(el);
            if (tsibutton is ToolStripDropDownButton && ((ToolStripDropDownButton)tsibutton).DropDownItems.Count > 0)
            {
                ts.Items.Add(tsibutton);
                shouldAddSeparator = true;
            }

            if (shouldAddSeparator)
            {
                ts.Items.Add(this._Separator);
            }

            // if we're embedded in a task, only show the the export button if user has export permissions
            bool exportTableAction, exportResultsAction;
            // Each export right uses the data-table specific action when ActionExists reports it;
            // otherwise it uses the generic file action. Example: DataTableActionExport is not
            // defined and FileActionExport is authorized, so exportTableAction is true.
            if (ActionProxy.ActionExists(eProgID.DataTableActionExport))
            {
                exportTableAction = ActionProxy.IsAuthorized(eProgID.DataTableActionExport);
            }
            else
            {
                exportTableAction = ActionProxy.IsAuthorized(eProgID.FileActionExport);
            }

            if (ActionProxy.ActionExists(eProgID.DataTableActionExportResults))
            {
                exportResultsAction = ActionProxy.IsAuthorized(eProgID.DataTableActionExportResults);
            }
            else
            {
                exportResultsAction = ActionProxy.IsAuthorized(eProgID.FileActionExportResults);
            }
            if (exportTableAction || exportResultsAction)
            {
                // The export button is added only when the builder returns an item, even if export
                // is authorized.
                tsibutton = this._CreateContextualExportButton(el);
                if (tsibutton != null)
                {
                    ts.Items.Add(tsibutton);
                }
            }
            ts.Items.Add(this._CreateContextualSendToButton(el));

            ts.Items.Add(this._Separator);
            // Properties is shown as an image only with a tooltip, matching the refresh item at
            // the start of the strip.
            ToolStripItem toolStripItemButton = this._CreateContextualPropertiesButton(el);
            toolStripItemButton.ToolTipText = _MenuText("Contextual.Tooltip.Properties");
            toolStripItemButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            ts.Items.Add(toolStripItemButton);

            return ts;
        }

        /// <summary>
        /// Strip for code and log elements. A log additionally gets problem navigation and, unless
        /// it is a decision log, the project log button.
        /// </summary>
        private ToolStrip _CreateToolStripForCode(Element el)
        {
            ToolStrip retVal = this._CreateBasicToolstrip(el);

            // For task embedded elements, don't allow the modify transformation
            Element parent = el.GetParent();
            // Modify and its separator appear only when the element has a parent that is not a
            // CodeTask. Elements with no parent, and elements inside a code task, get neither.
            if (parent != null && !(parent is CodeTask))
            {
                retVal.Items.Add(this._CreateContextualModifyElementButton(el));
                retVal.Items.Add(this._Separator);
            }

            // if we're embedded in a task, only show the the export button if user has export permissions
            bool exportCodeAction, exportLogAction;
            // Code export and log export each use their specific action when defined. In this
            // builder both fall back to FileActionExport.
            if (ActionProxy.ActionExists(eProgID.CodeActionExportCodeOnly))
            {
                exportCodeAction = ActionProxy.IsAuthorized(eProgID.CodeActionExportCodeOnly);
            }
            else
            {
                exportCodeAction = ActionProxy.IsAuthorized(eProgID.FileActionExport);
            }

            if (ActionProxy.ActionExists(eProgID.CodeActionExportLogOnly))
            {
                exportLogAction = ActionProxy.IsAuthorized(eProgID.CodeActionExportLogOnly);
            }
            else
            {
                exportLogAction = ActionProxy.IsAuthorized(eProgID.FileActionExport);
            }

            if (exportCodeAction || exportLogAction)
                retVal.Items.Add(this._CreateContextualExportButton(el));

            retVal.Items.Add(this._CreateContextualSendToButton(el));

            // The create button is built for the parent task rather than for this element. It is
            // added only when the builder returns an item.
            if (parent != null && parent.Type == ElementType.Task)
            {
                ToolStripItem createbutton = this._CreateContextualCreateButton(parent);
                if (createbutton != null)
                {
                    retVal.Items.Add(createbutton);
                }
            }

            // add the previous/next problem buttons for log elments
            // add the project log button (if not a decision log)
            if (el.Type == ElementType.Log)
            {
                retVal.Items.Add(this._Separator);
                retVal.Items.Add(this._CreateContextualLogPreviousProblemButton(el));
                retVal.Items.Add(this._CreateContextualLogNextProblemButton(el));
                // The cast to Log is only reached when the type is Log, so it relies on Log
                // elements being Log instances.
                if (!((Log)el).IsDecisionLog)
                {
                    retVal.Items.Add(this._Separator);
                    retVal.Items.Add(this._CreateContextualProjectLogButton());
                }
            }

            retVal.Items.Add(this._Separator);
            retVal.Items.Add(this._CreateContextualPropertiesButton(el));

            return retVal;
        }

        /// <summary>
        /// Strip for a code task. The export rights are computed before the strip exists because
        /// one flag, SaveAsActionAuthorized, gates both the save button at the front and the export
        /// button further on.
        /// </summary>
        private ToolStrip _CreateToolStripForCodeTask(Element el)
        {
            // if we're embedded in a task, only show the the export button if user has export permissions
            bool exportCodeAction, exportLogAction;
            if (ActionProxy.ActionExists(eProgID.CodeActionExportCodeOnly))
            {
                exportCodeAction = ActionProxy.IsAuthorized(eProgID.CodeActionExportCodeOnly);
            }
            else
            {
                exportCodeAction = ActionProxy.IsAuthorized(eProgID.FileActionExport);
            }

            if (ActionProxy.ActionExists(eProgID.CodeActionExportLogOnly))
            {
                exportLogAction = ActionProxy.IsAuthorized(eProgID.CodeActionExportLogOnly);
            }
            else
            {
                // Unlike the code/log builder, the log-export fallback here is
                // FileActionExportResults rather than FileActionExport.
                exportLogAction = ActionProxy.IsAuthorized(eProgID.FileActionExportResults);
            }
            bool SaveAsActionAuthorized = (exportCodeAction || exportLogAction);

            ToolStrip retVal = this._CreateBasicToolstrip(el);
            if (SaveAsActionAuthorized)
                retVal.Items.Add(this._CreateContextualSaveButton(el));
            retVal.Items.Add(this._CreateContextualRunButton(el));
            retVal.Items.Add(this._CreateContextualStopButton(el));
            retVal.Items.Add(this._Separator);
            // Server selection and connection buttons follow run/stop, grouped by separators.
            retVal.Items.Add(this._CreateContextualSelectServerButton(el));
            retVal.Items.Add(this._CreateContextualConnectToServerButton(el));

            retVal.Items.Add(this._Separator);

            // The analyze drop-down is added only when at least one of the two analyze actions is
            // authorized. _CreateContextualAnalyzeCodeButton adds one entry per authorized action,
            // so whenever it is added here it has one or two entries.
            if (ActionProxy.IsAuthorized(eProgID.ProgramActionAnalyzeProgram) || ActionProxy.IsAuthorized(eProgID.ProgramActionAnalyzeProgramForGrid))
            {
                retVal.Items.Add(this._CreateContextualAnalyzeCodeButton(el));
                retVal.Items.Add(this._Separator);
            }

            if (SaveAsActionAuthorized)
                retVal.Items.Add(this._CreateContextualExportButton(el));

            retVal.Items.Add(this._CreateContextualSendToButton(el));
            ToolStripItem createbutton = this._CreateContextualCreateButton(el);
            if (createbutton != null)
            {
                retVal.Items.Add(createbutton);
            }

            retVal.Items.Add(this._Separator);
            retVal.Items.Add(this._CreateContextualPropertiesButton(el));
            return retVal;
        }

        /// <summary>
        /// Builds a drop-down with an entry for flow analysis and/or grid analysis, each shown only
        /// if its action is authorized. Each entry carries the element in its Tag, so its click
        /// handler knows which program to analyze. If neither is authorized, the returned drop-down
        /// is empty.
        /// </summary>
        private ToolStripItem _CreateContextualAnalyzeCodeButton(Element el)
        {
            ToolStripDropDownButton tsddbutton = new ToolStripDropDownButton(_MenuText("Contextual.AnalyzeProgram"));
            tsddbutton.AutoToolTip = false;

            if (ActionProxy.IsAuthorized(eProgID.ProgramActionAnalyzeProgram))
            {
                ToolStripMenuItem tsmiForFlow = new ToolStripMenuItem(_MenuText("Contextual.AnalyzeProgramForFlow"));
                tsmiForFlow.AutoToolTip = false;
                tsmiForFlow.DisplayStyle = ToolStripItemDisplayStyle.Text;
                tsmiForFlow.Tag = el;
                tsmiForFlow.Click += new EventHandler(OnCodeAnalyzeProgram);
                tsddbutton.DropDownItems.Add(tsmiForFlow);
            }

            if (ActionProxy.IsAuthorized(eProgID.ProgramActionAnalyzeProgramForGrid))
            {
                ToolStripMenuItem tsmiForGrid = new ToolStripMenuItem(_MenuText("Contextual.AnalyzeProgramForGrid"));
                tsmiForGrid.AutoToolTip = false;
                tsmiForGrid.DisplayStyle = ToolStripItemDisplayStyle.Text;
                tsmiForGrid.Tag = el;
                tsmiForGrid.Click += new EventHandler(OnCodeAnalyzeProgramForGrid);
                tsddbutton.DropDownItems.Add(tsmiForGrid);
            }

            return tsddbutton;
        }

        /// <summary>
        /// Strip for the project log: logging on/off, problem navigation, clear, export, send-to
        /// and properties. The strip is also stored in tsProjectLogToolStrip, replacing any strip
        /// stored there before, and that same instance is returned.
        /// </summary>
        private ToolStrip _CreateToolStripForProjectLog(Element el)
        {
            this.tsProjectLogToolStrip = this._CreateBasicToolstrip(el);

            this.tsProjectLogToolStrip.Items.Add(this._CreateContextualProjectLogOnButton());
            this.tsProjectLogToolStrip.Items.Add(this._CreateContextualProjectLogOffButton());
            this.tsProjectLogToolStrip.Items.Add(this._Separator);
            this.tsProjectLogToolStrip.Items.Add(this._CreateContextualLogPreviousProblemButton(el));
            this.tsProjectLogToolStrip.Items.Add(this._CreateContextualLogNextProblemButton(el));
            this.tsProjectLogToolStrip.Items.Add(this._Separator);
            this.tsProjectLogToolStrip.Items.Add(this._CreateContextualProjectLogClearButton());
            this.tsProjectLogToolStrip.Items.Add(this._CreateContextualExportButton(el));
            this.tsProjectLogToolStrip.Items.Add(this._CreateContextualSendToButton(el));
            this.tsProjectLogToolStrip.Items.Add(this._Separator);
            this.tsProjectLogToolStrip.Items.Add(this._CreateContextualPropertiesButton(el));

            return this.tsProjectLogToolStrip;
        }

        /// <summary>
        /// Strip for report-like elements. A shortcut is unwrapped first, so the strip's Tag is the
        /// referenced element. A ReportBuilderElement backed by a WRS file gets the reduced strip
        /// from _CreateToolStripForGARRETRAReportFromWRS instead.
        /// </summary>
        private ToolStrip _CreateToolStripForGARRETRAReport(Element element)
        {
            Element el = element;
            if (el is ShortCutToElement)
                el = ((ShortCutToElement)el).ReferenceElement;
            ReportBuilderElement rbe = el as ReportBuilderElement;
            if (rbe != null && rbe.IsWRSFile)
                return this._CreateToolStripForGARRETRAReportFromWRS(rbe);
            ToolStrip retVal = this._CreateBasicToolstrip(el);

            retVal.Items.Add(_CreateContextualModifyReportButton(el));

            retVal.Items.Add(this._CreateContextualHeaderAndFooterButton(el));

            retVal.Items.Add(this._CreateContextualPageSetupButton(el));
            retVal.Items.Add(this._Separator);

            // The view buttons are kept as ToolStripButton references so their Checked state can
            // be set below once the open view is found. The as-cast yields null if a builder
            // returns another item type.
            ToolStripButton tsbNormalView = _CreateContextualNormalViewButton(el) as ToolStripButton;
            ToolStripButton tsbPageView = _CreateContextualPageViewButton(el) as ToolStripButton;

            retVal.Items.Add(tsbNormalView);
            retVal.Items.Add(tsbPageView);

            retVal.Items.Add(this._Separator);

            if (ActionProxy.IsAuthorized(eProgID.FileActionExport) || ActionProxy.IsAuthorized(eProgID.FileActionExportResults))
            {
                retVal.Items.Add(this._CreateContextualExportButton(el));
            }

            retVal.Items.Add(this._CreateContextualSendToButton(el));
            // Unlike the other builders, this call is added without a null check on the create
            // button's result.
            retVal.Items.Add(this._CreateContextualCreateButton(el));

            if (ActionProxy.IsAuthorized(eProgID.ActionMetadataPublish))
            {
                ToolStripItem ti = this._CreateContextualPublishButton(el);
                ti.Enabled = MetadataHelper.IsActiveProviderConnected;
                retVal.Items.Add(ti);
            }

            retVal.Items.Add(this._Separator);

            retVal.Items.Add(this._CreateContextualPropertiesButton(el));

            // View syncing happens only for a ReportBuilderElement that currently has a view
            // panel. Other report types keep the buttons' default checked state and never get the
            // Advanced button.
            if (rbe != null)
            {  // set up the toggling of the views and other controls
                ContentViewPanel cvp = FindElementViewEx(rbe);
                if (cvp != null)
                {
                    GarretraReportView srv = cvp.View as GarretraReportView;
                    // The initial checked states mirror the view's current LayoutMode, so a strip
                    // rebuilt while in page view starts with page view checked.
                    tsbNormalView.Checked = (srv.LayoutMode == GARRETRA.Report.Viewer.LayoutMode.Normal);
                    tsbPageView.Checked = (srv.LayoutMode == GARRETRA.Report.Viewer.LayoutMode.Page);
                    // Removing and then adding the handler keeps exactly one subscription when the
                    // strip is rebuilt for the same view. Removing a delegate that was never
                    // attached has no effect.
                    srv.PageViewChanged -= new EventHandler(OnGarretraReportPageViewChanged);
                    srv.PageViewChanged += new EventHandler(OnGarretraReportPageViewChanged);
                    // The Advanced button goes after properties, behind its own separator, and
                    // only when the view reports it can do advanced reporting.
                    if (srv.CanDoAdvancedReporting())
                    {
                        retVal.Items.Add(this._Separator);
                        retVal.Items.Add(this._CreateContextualAdvancedButton(el));
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// A WRS-file report gets only export (when authorized) and properties, with none of the
        /// view or modify controls.
        /// </summary>
        private ToolStrip _CreateToolStripForGARRETRAReportFromWRS(ReportBuilderElement rbe)
        {
            ToolStrip retVal = this._CreateBasicToolstrip(rbe);

            if (ActionProxy.IsAuthorized(eProgID.FileActionExport) || ActionProxy.IsAuthorized(eProgID.FileActionExportResults))
            {
                retVal.Items.Add(this._CreateContextualExportButton(rbe));
            }

            retVal.Items.Add(this._Separator);

            retVal.Items.Add(this._CreateContextualPropertiesButton(rbe));

            return retVal;
        }
        /// <summary>
        /// This acts as a hook into the report view radio buttons. In some cases where the
        /// The middle mouse button is clicked, things get out of sync.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGarretraReportPageViewChanged(object sender, EventArgs e)
        {
            // Finds the view buttons on the panel's strip by their item names. For the modify item
            // it prefers the snapshot variant and falls back to the plain modify-report item.
            GarretraReportView srv = sender as GarretraReportView;
            ContentViewPanel contentViewPanel = this.FindElementViewEx(srv.Element);
            ToolStripButton tsbNormalView, tsbPageView, tsbHeaderFooter;
            ToolStripItem tsiNotInAdvanced;

            tsbNormalView = contentViewPanel.GetToolStripMenuItem("GARRETRAReport_NormalView") as ToolStripButton;
            tsbPageView = contentViewPanel.GetToolStripMenuItem("GARRETRAReport_PageView") as ToolStripButton;
            tsbHeaderFooter = contentViewPanel.GetToolStripMenuItem("GARRETRAReport_HeaderFooter") as ToolStripButton;
            tsiNotInAdvanced = contentViewPanel.GetToolStripMenuItem("GARRETRAReport_ModifySnapshot");
            if (tsiNotInAdvanced == null)
            {
                tsiNotInAdvanced = contentViewPanel.GetToolStripMenuItem("GARRETRAReport_ModifyReport");
            }

            // If any expected item is missing, the strip does not match this view's controls. The
            // handler is detached and the panel's main strip is recreated instead of being updated
            // in place.
            if (tsbNormalView == null || tsbPageView == null || tsiNotInAdvanced == null || tsbHeaderFooter == null)
            {
                srv.PageViewChanged -= new EventHandler(OnGarretraReportPageViewChanged);
                contentViewPanel.RecreateMainToolStrip(false);
                return;
            }

            // Normal layout checks the normal button and enables modify. Any other layout is
            // treated as page view: page is checked and modify is disabled. Header/footer is
            // enabled in both cases.
            if (srv.LayoutMode == GARRETRA.Report.Viewer.LayoutMode.Normal)
            {
                tsbNormalView.Checked = true;
                tsbPageView.Checked = false;
                tsiNotInAdvanced.Enabled = true;
                tsbHeaderFooter.Enabled = true;
            }
            else  //  page view mode
            {
                tsbNormalView.Checked = false;
                tsbPageView.Checked = true;
                tsiNotInAdvanced.Enabled = false;  // in page view mode, modify is disabled
                tsbHeaderFooter.Enabled = true;
            }
        }

        /// <summary>
        /// Strip for documents: edit, export, send-to, optional publish and properties. A shortcut
        /// is unwrapped so the buttons act on the referenced document.
        /// </summary>
        private ToolStrip _CreateToolStripForDocument(Element element)
        {
            Element el = element;
            if (el is ShortCutToElement)
                el = ((ShortCutToElement)el).ReferenceElement;
            ToolStrip retVal = this._CreateBasicToolstrip(el);

            retVal.Items.Add(_CreateContextualEditDocumentButton(el));
            retVal.Items.Add(this._Separator);
            if (ActionProxy.IsAuthorized(eProgID.FileActionExport) || ActionProxy.IsAuthorized(eProgID.FileActionExportResults))
            {
                retVal.Items.Add(this._CreateContextualExportButton(el));
            }
            retVal.Items.Add(this._CreateContextualSendToButton(el));

            if (ActionProxy.IsAuthorized(eProgID.ActionMetadataPublish))
            {
                ToolStripItem ti = this._CreateContextualPublishButton(el);
                ti.Enabled = MetadataHelper.IsActiveProviderConnected;
                retVal.Items.Add(ti);
            }

            retVal.Items.Add(this._Separator);

            retVal.Items.Add(this._CreateContextualPropertiesButton(el));

            return retVal;
        }

        /// <summary>
        /// Strip for external files: save, optional publish and properties. Save is disabled only
        /// when the element is ISaveable and reports CanSaveAs as false. An element that is not
        /// ISaveable keeps the save button enabled.
        /// </summary>
        private ToolStrip _CreateToolStripForExternalFile(Element el)
        {
            ToolStrip retVal = this._CreateBasicToolstrip(el);

            ToolStripItem savebutton = this._CreateContextualSaveButton(el);
            if (el is ISaveable && !(el as ISaveable).CanSaveAs)
                savebutton.Enabled = false;

            retVal.Items.Add(savebutton);
            retVal.Items.Add(this._Separator);

            if (ActionProxy.IsAuthorized(eProgID.ActionMetadataPublish))
            {
                ToolStripItem ti = this._CreateContextualPublishButton(el);
                ti.Enabled = MetadataHelper.IsActiveProviderConnected;
                retVal.Items.Add(ti);
            }

            retVal.Items.Add(this._CreateContextualPropertiesButton(el));

            return retVal;
        }

        /// <summary>
        /// Strip for notes: export when either export action is authorized, then send-to, a
        /// separator and properties.
        /// </summary>
        private ToolStrip _CreateToolStripForNote(Element el)
        {
            ToolStrip retVal = this._CreateBasicToolstrip(el);

            // if we're embedded in a task, only show the the export button if user has export permissions
            if (ActionProxy.IsAuthorized(eProgID.FileActionExport) || ActionProxy.IsAuthorized(eProgID.FileActionExportResults))
            {
                retVal.Items.Add(this._CreateContextualExportButton(el));
            }

            retVal.Items.Add(this._CreateContextualSendToButton(el));

            retVal.Items.Add(this._Separator);

            retVal.Items.Add(this._CreateContextualPropertiesButton(el));

            return retVal;
        }
        #endregion
    }
}
