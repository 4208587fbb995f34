/*
 * Builds the items of the contextual toolbars and menus shown for project elements, and handles
 * their clicks. Each builder creates ToolStrip items, stores the element they act on in Tag,
 * attaches a click handler, and sets Enabled from the element's capabilities and from ActionProxy
 * authorization; the handlers read Tag back to find their target. Stop buttons are registered in
 * lstContextStopButtons so UpdateContextSensitiveStop can switch them later, and run buttons are
 * switched from lstContextRunButtons. Report commands find their report view through ReportViewOf,
 * which opens the view first, and both report-creation commands go through one CreateReport
 * routine that adds a new report to the default process flow.
 */
namespace GARRETRA.EG.JalraLin 
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    using ProjectElements;
    using ProjectElementViews;

    using GARRETRA.EG.SDS.Model;
    using GARRETRA.EG.SDS.Model.Proxies;
    using GARRETRA.Shared;
    using GARRETRA.SharedImages;

    #endregion Using Directives

    public sealed partial class MainForm : Form
    {
        /// <summary>
        /// Returns one checkable item per server in the broker's root Servers collection. If the
        /// element is not a SubmitableElement, it returns an empty array rather than null, so
        /// callers can always call AddRange on the result.
        /// </summary>
        private ToolStripItem[] _CreateContextualSelectServerItems(
            GARRETRA.EG.ProjectElements.Element el)
        {
            List<ToolStripItem> itemsList = new List<ToolStripItem>();

            SubmitableElement submitElement = el as SubmitableElement;
            if (null != submitElement)
            {
                // Show Request Server item if element supports it.

                GARRETRA.EG.SDS.Model.Broker broker = new GARRETRA.EG.SDS.Model.Broker();
                // A new Broker is made on every call, so the list reflects the servers known at
                // the moment the menu is built, not when the element was created.
                GARRETRA.EG.SDS.Model.Collection serversCollection = broker.Root.Servers;

                foreach (GARRETRA.EG.SDS.Model.Server server in serversCollection)
                {
                    // The item text includes the connected/not-connected wording, so it is not the
                    // bare server name.
                    string serverName = GetContextualServerNameWithConnectionStatus(
                        server);

                    ToolStripMenuItem tsSelectServer = new ToolStripMenuItem(
                        serverName);
                    tsSelectServer.DisplayStyle = ToolStripItemDisplayStyle.Text;
                    // Name holds the same formatted text as the label, connection status included,
                    // so any lookup by Name must use that formatted string and not server.Name.
                    tsSelectServer.Name = serverName;
                    // Tag pairs the element with the server so the shared click handler knows both
                    // which element to change and which server was chosen.
                    tsSelectServer.Tag = new SelectServerInfo(submitElement,
                        server);

                    // The element stores its server as a name, so the match is by name: if no
                    // server name matches, no item is checked, and if several servers share the
                    // name, each of them is checked.
                    if (server.Name == submitElement.Server)
                    {
                        tsSelectServer.Checked = true;
                    }

                    tsSelectServer.Click += OnCodeSelectSpecificServer;

                    itemsList.Add(tsSelectServer);
                }
            }

            return itemsList.ToArray();
        }

        /// <summary>
        /// Chooses the not-connected or the connected resource format and fills its first
        /// placeholder with the server name; for a format such as "{0} (connected)" and a server
        /// named Local, the result is "Local (connected)".
        /// </summary>
        private string GetContextualServerNameWithConnectionStatus(
            GARRETRA.EG.SDS.Model.Server s)
        {
            string strSelected = _MenuText(
                "Contextual.SelectServer.NotConnected");

            // The not-connected text is the default and is replaced only when the server reports a
            // live connection.
            if (s.IsConnected)
            {
                strSelected = _MenuText(
                    "Contextual.SelectServer.Connected"
                    );
            }

            string serverNameStripped = string.Format(
                strSelected, s.Name);

            return serverNameStripped;
        }

        /// <summary>
        /// The Send To drop-down holds the items built by _CreateContextualSendToMenu, and
        /// OnSendToDropDownOpening is attached to run when the list opens.
        /// </summary>
        private ToolStripItem _CreateContextualSendToButton(
            GARRETRA.EG.ProjectElements.Element el)
        {
            ToolStripDropDownButton tsSendToButton =
                new ToolStripDropDownButton(_MenuText("Contextual.SendTo"));

            tsSendToButton.AutoToolTip = false;
            tsSendToButton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;

            ToolStripItem[] sendToItems = _CreateContextualSendToMenu(el);

            tsSendToButton.DropDownItems.AddRange(sendToItems);

            tsSendToButton.DropDownOpening += OnSendToDropDownOpening;

            // For ODSResult elements the result's CanSend flag decides first; other element types
            // keep the default enabled state of a new item.
            if (el is ODSResult)
            {
                tsSendToButton.Enabled = ((ODSResult)el).CanSend;
            }

            // The empty-list check runs only while the button is still enabled, so the outcome is
            // (not a result, or CanSend) and at least one Send To item; an unauthorized user with
            // no items sees a disabled button.
            if (tsSendToButton.Enabled)
            {
                tsSendToButton.Enabled = sendToItems.Length > 0
                    ;
            }

            return tsSendToButton;
        }

        /// <summary>
        /// The stop button starts disabled and is kept in lstContextStopButtons so
        /// UpdateContextSensitiveStop can enable it when work is running; its Tag carries the
        /// element for OnCodeStop.
        /// </summary>
        private ToolStripItem _CreateContextualStopButton(
            GARRETRA.EG.ProjectElements.Element el)
        {             
            ToolStripButton tsStopContextualButton = new ToolStripButton(
                _MenuText("Program.Stop"));

            tsStopContextualButton.AutoToolTip = false;
            tsStopContextualButton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
	
            tsStopContextualButton.Enabled = false;
            tsStopContextualButton.Image = Images.GetIconAsBitmap
                (Images.IMAGEID.Stop,
				Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            tsStopContextualButton.Tag = el;
            tsStopContextualButton.Click += OnCodeStop;
            // Registering the button here is what lets later state changes reach it; a stop button
            // not added to this list would stay disabled.
            lstContextStopButtons.Add(tsStopContextualButton);

            return tsStopContextualButton;
        }

        /// <summary>
        /// The Zoom drop-down lists the fixed zoom items and attaches OnZoomDropDownOpening to run
        /// when the list opens.
        /// </summary>
        private ToolStripItem _CreateContextualZoomButton()
        {
            ToolStripDropDownButton tsZoomButton =
                new ToolStripDropDownButton(_MenuText("Contextual.Zoom"));

            tsZoomButton.AutoToolTip = false;
            tsZoomButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
	
            tsZoomButton.DropDownItems.AddRange(_CreateContextualZoomMenu());
	
            tsZoomButton.DropDownOpening += OnZoomDropDownOpening;

            return tsZoomButton;
        }

        /// <summary>
        /// Returns Save and Save As, both tagged with the element so OnFileSave and OnFileSaveAs
        /// act on it and not only on whatever is active.
        /// </summary>
        private ToolStripItem[] _CreateContextualSaveMenu(
            GARRETRA.EG.ProjectElements.Element el)
        {
            ToolStripMenuItem tsFileSaveMenu =
                new ToolStripMenuItem(_MenuText("File.Save"));

            tsFileSaveMenu.AutoToolTip = false;
            tsFileSaveMenu.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
	
            tsFileSaveMenu.Tag = el;
            tsFileSaveMenu.Click += OnFileSave;
	
            ToolStripMenuItem tsFileSaveAsMenu = new ToolStripMenuItem(
                _MenuText("File.SaveAs"));

            tsFileSaveMenu.AutoToolTip = false;
            tsFileSaveAsMenu.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
	
            tsFileSaveAsMenu.Tag = el;
            tsFileSaveAsMenu.Click += OnFileSaveAs;

            return new ToolStripItem[]{tsFileSaveMenu, tsFileSaveAsMenu};
        }
        
		/// <summary>
		/// Builds an optional Export item and an always-present Export As Step item. Which
		/// permission check applies depends on the element's kind: input data, exact Code or
		/// CodeTask, or anything else.
		/// </summary>
		private ToolStripItem[] _CreateContextualExportMenu(
            GARRETRA.EG.ProjectElements.Element el)
        {
            string strMenuItem;

            ToolStripMenuItem tsFileExportMenu = null;

            // Change for 120791.  menu based on whether the element is data or not
            bool isInputData = false;
            if (null != el)
            {
                // Any element implementing ICanBeInputData is treated as data for the export rules
                // below.
                isInputData = el is GARRETRA.Shared.ICanBeInputData;
            }

            //To see if data export is allowed instead of just wex or wdm
            bool allowDataExportToDataset = false;
            // GetType equality matches only these two exact types; a subclass of Code or CodeTask
            // falls into the third, general branch.
            if (el.GetType() == typeof(GARRETRA.EG.ProjectElements.Code) || el.GetType() == typeof(GARRETRA.EG.ProjectElements.CodeTask))
            {
               allowDataExportToDataset = true;
            }

            bool allowDataExportToFormat = false;
            // Each permission here follows the same pattern: if the newer action ID is registered,
            // its authorization decides; otherwise the older File action ID is checked instead.
            if (ActionProxy.ActionExists(eProgID.kProgID_ExportTableDataToFormat))
            {
                allowDataExportToFormat = ActionProxy.IsAuthorized(eProgID.kProgID_ExportTableDataToFormat);
            }
            else
            {
                allowDataExportToFormat = ActionProxy.IsAuthorized(eProgID.kProgID_FileExportTableDataToFormat);
            }

            bool allowDataExportToDataset2 = false;
            if (ActionProxy.ActionExists(eProgID.kProgID_ExportTableDataToDataset))
            {
                allowDataExportToDataset2 = ActionProxy.IsAuthorized(eProgID.kProgID_ExportTableDataToDataset);
            }
            else
            {
                allowDataExportToDataset2 = ActionProxy.IsAuthorized(eProgID.kProgID_FileExportTableDataToDataset);
            }

            // Data export counts as allowed when either the to-format or the to-dataset permission
            // is granted.
            bool allowedDataExport = allowDataExportToFormat || allowDataExportToDataset2;

            bool allowDataExport = false;
            if (ActionProxy.ActionExists(eProgID.kProgID_ExportTableDataToCSV))
            {
                allowDataExport = ActionProxy.IsAuthorized(eProgID.kProgID_ExportTableDataToCSV);
            }
            else
            {
                allowDataExport = ActionProxy.IsAuthorized(eProgID.kProgID_FileExportTableDataToFormat);
            }           

            bool allowCodeExport = false;
            if (ActionProxy.ActionExists(eProgID.kProgID_ExportTableDataToCSV))
            {
                allowCodeExport = ActionProxy.IsAuthorized(eProgID.kProgID_ExportTableDataToCSV);
            }
            else
            {
                allowCodeExport = ActionProxy.IsAuthorized(eProgID.kProgID_FileExportTableDataToFormat);
            }

            // Three exclusive cases decide whether the Export item exists: input data needs the
            // format-or-dataset permission; Code and CodeTask need the CSV permission (or its
            // fallback); all other elements need either the File export-to-format or the File
            // export-to-dataset permission. If the matching check fails, tsFileExportMenu stays
            // null.
            if (isInputData)
            {
                if (allowedDataExport)
                {
                    strMenuItem = _MenuText("Contextual.Export.Format");

                    // The resource text is a format string filled with the element's label, so the
                    // menu names the element being exported.
                    tsFileExportMenu = new ToolStripMenuItem(
                       String.Format(
                        strMenuItem,
                        el.Label));

                    tsFileExportMenu.AutoToolTip = false;
                    tsFileExportMenu.DisplayStyle =
                        ToolStripItemDisplayStyle.ImageAndText;

                    tsFileExportMenu.Tag = el;
                    tsFileExportMenu.Click += OnFileExport;
                }
            }
            else if (allowDataExportToDataset)
            {
                if (allowDataExport || allowCodeExport)
                {
                    strMenuItem = _MenuText("Contextual.Export.Format");

                    tsFileExportMenu = new ToolStripMenuItem(
                       String.Format(
                        strMenuItem,
                        el.Label));

                    tsFileExportMenu.AutoToolTip = false;
                    tsFileExportMenu.DisplayStyle =
                        ToolStripItemDisplayStyle.ImageAndText;

                    tsFileExportMenu.Tag = el;
                    tsFileExportMenu.Click += OnFileExport;
                }
            }
            else if (ActionProxy.IsAuthorized(eProgID.kProgID_FileExportTableDataToFormat) || ActionProxy.IsAuthorized(eProgID.kProgID_FileExportTableDataToDataset))
            {
                strMenuItem = _MenuText("Contextual.Export.Format");

                tsFileExportMenu = new ToolStripMenuItem(
                   String.Format(
                    strMenuItem,
                    el.Label));

                tsFileExportMenu.AutoToolTip = false;
                tsFileExportMenu.DisplayStyle =
                    ToolStripItemDisplayStyle.ImageAndText;

                tsFileExportMenu.Tag = el;
                tsFileExportMenu.Click += OnFileExport;
            }

            // Export As Step is always built, whatever the permissions; only its Enabled state
            // reflects them.
            strMenuItem = _MenuText("Contextual.ExportAsStep.Format");

            ToolStripMenuItem tsFileExportAsStepMenu = new ToolStripMenuItem(
                String.Format(
                strMenuItem,
                el.Label));
            
            tsFileExportAsStepMenu.AutoToolTip = false;
            tsFileExportAsStepMenu.DisplayStyle =
            ToolStripItemDisplayStyle.ImageAndText;
            tsFileExportAsStepMenu.Image = Images.GetIconAsBitmap
                (Images.IMAGEID.ExportAsStep,
                Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            tsFileExportAsStepMenu.Tag = el;

            tsFileExportAsStepMenu.Click += OnFileExportAsStep;
            // Below, the enabled state is narrowed with the same permission that governed the
            // Export item for this element's kind, so Export As Step needs both the element's own
            // ability and that permission.
            tsFileExportAsStepMenu.Enabled = el.CanExportAsStep;
            if (isInputData)
            {
                tsFileExportAsStepMenu.Enabled = el.CanExportAsStep && allowedDataExport;
            }
            else if (allowDataExportToDataset)
            {
                tsFileExportAsStepMenu.Enabled = el.CanExportAsStep && (allowDataExport || allowCodeExport);
            }
            else
            {
                tsFileExportAsStepMenu.Enabled = el.CanExportAsStep && (ActionProxy.IsAuthorized(eProgID.kProgID_FileExportTableDataToFormat) ||
                    ActionProxy.IsAuthorized(eProgID.kProgID_FileExportTableDataToDataset));
            }
   
            // With no Export item, the result has one entry; otherwise it has two, with Export
            // first.
            if (null == tsFileExportMenu)
            {
                return new ToolStripItem[] 
                {
                 tsFileExportAsStepMenu
                };
            }

            return new ToolStripItem[]{tsFileExportMenu, tsFileExportAsStepMenu};
        }       
        
		/// <summary>
		/// Collects the Send To items. Each group is added only when its action is authorized, so
		/// the result can be empty; _CreateContextualSendToButton then disables the drop-down.
		/// </summary>
		private ToolStripItem[] _CreateContextualSendToMenu(
            GARRETRA.EG.ProjectElements.Element el)
		{
            List<ToolStripItem> lItems = new List<ToolStripItem>();

            // Send to Email
            //
            if (ActionProxy.IsAuthorized(eProgID.kProgID_OpenMailClient))
            {
                // The email pair and its trailing separator are added only together, under the
                // mail-client permission; Email As Step is further enabled by the element's
                // CanSendToAsStep.
                ToolStripMenuItem tsFileMailMenu =
                    new ToolStripMenuItem(_MenuText("File.SendTo.Email"));

                tsFileMailMenu.AutoToolTip = false;
                tsFileMailMenu.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;

                tsFileMailMenu.Tag = el;
                tsFileMailMenu.Click += OnSendToMail;

                lItems.Add(tsFileMailMenu);

                ToolStripMenuItem tsFileMailAsStepMenu =
                    new ToolStripMenuItem(_MenuText("File.SendTo.EmailAsStep"));

                tsFileMailAsStepMenu.AutoToolTip = false;
                tsFileMailMenu.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;

                tsFileMailAsStepMenu.Image = Images.GetIconAsBitmap
                    (Images.IMAGEID.EmailAsStep, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
                tsFileMailAsStepMenu.Tag = el;

                tsFileMailAsStepMenu.Click += OnFileMailAsStep;
                tsFileMailAsStepMenu.Enabled = el.CanSendToAsStep;

                lItems.Add(tsFileMailAsStepMenu);
                lItems.Add(_Separator);
            }
            // Send to SystemViewer
            //
            string strSystemViewer = SharedEnvironment.HtmlSystemViewer;
            // Marks the access key: an ampersand is inserted before the first character that is
            // not r, s, w, e, p (either case) or a space, and the loop stops there. For a text
            // such as "Sweep View", the scan passes S, w, e, e, p and the space, then inserts
            // before V, giving "Sweep &View". If every character is in the set, or the text is
            // empty, no ampersand is added.
            for (int i = 0; i < strSystemViewer.Length; i++)
            {
                string strRight = strSystemViewer[i].ToString();
                if (strRight.IndexOfAny(new char[]{'r', 's', 'w', 'e', 'p', 'R',
                                                      'S', 'W', 'E', 'P', ' '}) < 0)
                {
                    // Inserting at i shifts the rest of the string right, and the break stops the
                    // loop before it reaches the shifted characters, so only one ampersand is
                    // added.
                    strSystemViewer = strSystemViewer.Insert(i, "&");
                    break;
                }
            }

            // The system viewer item is added only when authorized, and is enabled by the
            // element's CanSendToSystemViewer.
            if (ActionProxy.IsAuthorized(eProgID.kProgID_OpenSystemViewer))
            {
                ToolStripMenuItem tsFileSystemViewer = new ToolStripMenuItem(strSystemViewer);
                tsFileSystemViewer.AutoToolTip = false;
                tsFileSystemViewer.DisplayStyle = ToolStripItemDisplayStyle.Text;
                tsFileSystemViewer.Tag = el;
                tsFileSystemViewer.Enabled = el.CanSendToSystemViewer;
                tsFileSystemViewer.Click += OnSendToSystemViewer;
				
                lItems.Add(tsFileSystemViewer);
            }

            // Send To Microsoft Products
            //
            if (ActionProxy.IsAuthorized(eProgID.kProgID_HtmlToMicrosoftProduct))
            {
                #region SendTo.Word
                // Word, Excel and PowerPoint are added as a group under one permission; each is
                // enabled only when the element supports that target and the Office application
                // reports itself available.
                ToolStripMenuItem tsFileSendToWord = 
                    new ToolStripMenuItem(_MenuText("File.SendTo.Word"));

                tsFileSendToWord.AutoToolTip = false;
                tsFileSendToWord.DisplayStyle =
                    ToolStripItemDisplayStyle.ImageAndText;
                tsFileSendToWord.Image = Images.GetIconAsBitmap
                    (Images.IMAGEID.Word, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
                tsFileSendToWord.Tag = el;
                tsFileSendToWord.Enabled = el.CanSendToWord && 
                    GARRETRA.Shared.MSOffice.OfficeEnvironment.Word.IsAvailable;
                tsFileSendToWord.Click += OnSendToWord;

                lItems.Add(tsFileSendToWord);
                #endregion

                #region SendTo.Excel
                ToolStripMenuItem tsFileSendToExcel = 
                    new ToolStripMenuItem(_MenuText("File.SendTo.Excel"));

                tsFileSendToExcel.AutoToolTip = false;
                tsFileSendToExcel.DisplayStyle =
                    ToolStripItemDisplayStyle.ImageAndText;
                tsFileSendToExcel.Image = Images.GetIconAsBitmap
                    (Images.IMAGEID.Excel, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
                tsFileSendToExcel.Tag = el;
                tsFileSendToExcel.Enabled = el.CanSendToExcel && 
                    GARRETRA.Shared.MSOffice.OfficeEnvironment.Excel.IsAvailable;
                tsFileSendToExcel.Click += OnSendToExcel;

                lItems.Add(tsFileSendToExcel);
                #endregion

                #region SendTo.PowerPoint
                ToolStripMenuItem tsFileSendToPowerPoint = 
                    new ToolStripMenuItem(_MenuText("File.SendTo.PowerPoint"));

                tsFileSendToPowerPoint.AutoToolTip = false;
                tsFileSendToPowerPoint.DisplayStyle =
                    ToolStripItemDisplayStyle.ImageAndText;
                tsFileSendToPowerPoint.Image = Images.GetIconAsBitmap
                    (Images.IMAGEID.PowerPoint, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
                tsFileSendToPowerPoint.Tag = el;
                tsFileSendToPowerPoint.Enabled = el.CanSendToPowerPoint && 
                    GARRETRA.Shared.MSOffice.OfficeEnvironment.PowerPoint.IsAvailable;
                tsFileSendToPowerPoint.Click += OnSendToPowerPoint;

                lItems.Add(tsFileSendToPowerPoint);
                #endregion
            }

            // Send to JMP
            //
            if ((el is ShortCutToData) || (el is OMData))
            {
                // JMP is offered only for ShortCutToData and OMData elements that pass the
                // SendToJmp permission.
                if (ActionProxy.IsAuthorized(eProgID.kProgID_SendToJmp)) 
                {
                    ToolStripMenuItem tsFileSendToJmp = 
                        new ToolStripMenuItem(_MenuText("File.SendTo.Jmp"));

                    tsFileSendToJmp.AutoToolTip = false;
                    tsFileSendToJmp.DisplayStyle =
                        ToolStripItemDisplayStyle.ImageAndText;
                    tsFileSendToJmp.Image = Images.GetIconAsBitmap
                        (Images.IMAGEID.Jmp, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
                    tsFileSendToJmp.Tag = el;
                    // Enabled repeats the permission check and adds an installation check, so the
                    // item appears but stays disabled when JMP is not available.
                    tsFileSendToJmp.Enabled = 
                        ActionProxy.IsAuthorized(eProgID.kProgID_SendToJmp) &&
                        JmpInstallation.IsJmpAvailable();
                    tsFileSendToJmp.Click += OnSendToJmp;

                    lItems.Add(tsFileSendToJmp);
                }
            }

            // May be an empty array when no send-to permission is granted.
            return lItems.ToArray(); 
		}

        /// <summary>
        /// Returns the Create items for an element, or null. Results give report and snapshot
        /// items; report elements give copy items; any other element gives a stored process item,
        /// but only when that action is authorized. Callers must handle null, which is returned for
        /// results that cannot hold a report and for unauthorized stored process creation.
        /// </summary>
        private ToolStripItem[] _CreateContextualCreateMenu(
            GARRETRA.EG.ProjectElements.Element el)
        {
            // Report Support
            // 
            if (el.Type == ElementType.ODSResult)
            {
                // Matching on Type and then casting with as still leaves the null check below, so
                // a Type value that does not agree with the runtime class falls through to a null
                // return.
                ODSResult result = el as ODSResult;

                // Only results a report can hold are valid
                if (result != null &&
                    result.CanCreateReport)
                {
                    // Create Report and Create Report Snapshot both carry the element in Tag; the
                    // handlers pass it to CreateReport, which turns a result into the first item
                    // of the new report.
                    ToolStripMenuItem tmiCreateReport =
                        new ToolStripMenuItem(_MenuText("Contextual.CreateReport"));

                    tmiCreateReport.AutoToolTip = false;
                    tmiCreateReport.DisplayStyle =
                        ToolStripItemDisplayStyle.ImageAndText;
                    tmiCreateReport.Tag = el;
					tmiCreateReport.Image = Images.GetIconAsBitmap
                        (Images.IMAGEID.Report, Images.SMALLIMAGESIZE,
                        Images.SMALLIMAGESIZE);
                    tmiCreateReport.Click += OnCreateReport;
                    // The guard above already required CanCreateReport, so this item is enabled
                    // here; the snapshot item below has its own separate flag.
                    tmiCreateReport.Enabled = result.CanCreateReport;

                    ToolStripMenuItem tmiCreateReportSnapshot =
                        new ToolStripMenuItem(
                        _MenuText("Contextual.CreateReportSnapshot"));

                    tmiCreateReportSnapshot.AutoToolTip = false;
                    tmiCreateReportSnapshot.DisplayStyle = 
                        ToolStripItemDisplayStyle.ImageAndText;
                    tmiCreateReportSnapshot.Tag = el;
                    tmiCreateReportSnapshot.Image = Images.GetIconAsBitmap
                        (Images.IMAGEID.ReportSnapshot, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
                    tmiCreateReportSnapshot.Click += OnCreateReportSnapshot;
                    tmiCreateReportSnapshot.Enabled = result.CanCreateReportSnapshot;

                    return new ToolStripItem[]{tmiCreateReport,
                                                  tmiCreateReportSnapshot};
                }

                return null;
            }

            // Duplicate report
            //
            if (el.Type == ElementType.ReportBuilderElement)
            {
                // Reports offer copies: a snapshot can only be copied as another snapshot, while
                // an editable report can be duplicated or turned into a snapshot.
                ReportBuilderElement reportBuilderElement = el as ReportBuilderElement;

                if (reportBuilderElement.IsSnapshot)
                {
                    ToolStripMenuItem duplicateSnapshotReport =
                        new ToolStripMenuItem(_MenuText("Contextual.CreateCopy"));

                    duplicateSnapshotReport.AutoToolTip = false;
                    duplicateSnapshotReport.DisplayStyle =
                        ToolStripItemDisplayStyle.ImageAndText;
                    duplicateSnapshotReport.Tag = el;
					duplicateSnapshotReport.Image = Images.GetIconAsBitmap
                        (Images.IMAGEID.ReportSnapshot, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
                    // The copy of a snapshot goes through the snapshot handler, which builds a new
                    // snapshot with the original's style and result items.
                    duplicateSnapshotReport.Click += OnCreateReportSnapshot;

                    return new ToolStripItem[] { duplicateSnapshotReport };
                }
                else
                {
                    ToolStripMenuItem duplicateReportMenu =
                        new ToolStripMenuItem(
                        _MenuText("Contextual.DuplicateReport"));

                    duplicateReportMenu.AutoToolTip = false;
                    duplicateReportMenu.DisplayStyle =
                        ToolStripItemDisplayStyle.ImageAndText;
                    duplicateReportMenu.Tag = el;
					duplicateReportMenu.Image = Images.GetIconAsBitmap
                        (Images.IMAGEID.Report, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
                    // Duplicating uses the plain report handler, so the copy is an editable report
                    // with the original's label, made unique, plus its style and results.
                    duplicateReportMenu.Click += OnCreateReport;

                    ToolStripMenuItem snapshotReportMenu =
                        new ToolStripMenuItem(
                        _MenuText("Contextual.CreateReportSnapshot"));

                    snapshotReportMenu.AutoToolTip = false;
                    snapshotReportMenu.DisplayStyle = 
                        ToolStripItemDisplayStyle.ImageAndText;
                    snapshotReportMenu.Tag = el;
                    snapshotReportMenu.Image = Images.GetIconAsBitmap
                        (Images.IMAGEID.ReportSnapshot, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
                    snapshotReportMenu.Click += OnCreateReportSnapshot;

                    return new ToolStripItem[] { duplicateReportMenu, 
                                                snapshotReportMenu };
                }
            }

            // Stored Process support
            //
            if (!ActionProxy.IsAuthorized(eProgID.kProgID_CreateStoredProcess))
            {
                // Without stored-process permission, other elements get no Create items at all,
                // shown by a null return.
                return null;
            }

            ToolStripMenuItem tmiCreateOnStoredProcess = 
                new ToolStripMenuItem(_MenuText("Contextual.StoredProcess"));

            tmiCreateOnStoredProcess.AutoToolTip = false;
            tmiCreateOnStoredProcess.DisplayStyle =
                ToolStripItemDisplayStyle.ImageAndText;
            tmiCreateOnStoredProcess.Tag = el;
			tmiCreateOnStoredProcess.Image = Images.GetIconAsBitmap
                (Images.IMAGEID.StoredProcess, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            tmiCreateOnStoredProcess.Click += OnCreateStoredProcess;
            // The stored process item is shown once authorized but is enabled only while the
            // active metadata provider is connected.
            tmiCreateOnStoredProcess.Enabled =
                MetadataHelper.IsActiveProviderConnected;

            return new ToolStripItem[1]{ tmiCreateOnStoredProcess };
        }

        /// <summary>
        /// Builds the report-modification items; snapshot reports lose Edit Report Contents but
        /// keep the rest. The insert and style items carry no Tag, so their handlers find the
        /// report through ReportViewOf's walk up the owner chain or the active element.
        /// </summary>
        private ToolStripItem[] _CreateContextualModifyReportMenu(
            GARRETRA.EG.ProjectElements.Element el)
        {
            ReportBuilderElement reportBuilderElement =
                el as ReportBuilderElement;

            ToolStripMenuItem tmiEditReportContents = null;
            // Edit Report Contents is created only for non-snapshot reports, so it stays null for
            // snapshots and is left out of the snapshot array below.
            if (!reportBuilderElement.IsSnapshot)
            {
                tmiEditReportContents = new ToolStripMenuItem
                    (_MenuText("Contextual.EditReportContents"));

                tmiEditReportContents.AutoToolTip = false;
                tmiEditReportContents.DisplayStyle =
                    ToolStripItemDisplayStyle.ImageAndText;
                tmiEditReportContents.Tag = el;
				tmiEditReportContents.Image = Images.GetIconAsBitmap
                    (Images.IMAGEID.Report, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
                tmiEditReportContents.Click += OnEditReportContents;
            }

            ToolStripMenuItem tmiInsertText =
                new ToolStripMenuItem(_MenuText("Contextual.InsertText"));

            tmiInsertText.AutoToolTip = false;
            tmiInsertText.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tmiInsertText.Click += OnInsertText;

            ToolStripMenuItem tmiInsertImage = 
                new ToolStripMenuItem(_MenuText("Contextual.InsertImage"));

            tmiInsertImage.AutoToolTip = false;
            tmiInsertImage.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tmiInsertImage.Click += OnInsertImage;

            ToolStripMenuItem tmiRemoveAllPageBreaks =
                new ToolStripMenuItem(_MenuText("Contextual.RemoveAllPageBreaks"));

            tmiRemoveAllPageBreaks.AutoToolTip = false;
            tmiRemoveAllPageBreaks.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tmiRemoveAllPageBreaks.Click += OnRemoveAllPageBreaks;

            ToolStripMenuItem tmiApplyReportStyleToAllItems =
                new ToolStripMenuItem
                (_MenuText("Contextual.ApplyReportStyleToAllItems"));

            tmiApplyReportStyleToAllItems.AutoToolTip = false;
            tmiApplyReportStyleToAllItems.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tmiApplyReportStyleToAllItems.Click += OnApplyReportStyleToAllItems;

            if (!reportBuilderElement.IsSnapshot)
            {
                // Both layouts use the shared _Separator between the insert commands and the
                // page-break and style commands.
                return new ToolStripItem[]
                        {
                            tmiEditReportContents,
                            tmiInsertText,
                            tmiInsertImage,
                            _Separator,
                            tmiRemoveAllPageBreaks,
                            tmiApplyReportStyleToAllItems
                        };
            }

            return new ToolStripItem[]
                        {
                            tmiInsertText,
                            tmiInsertImage,
                            _Separator,
                            tmiRemoveAllPageBreaks,
                            tmiApplyReportStyleToAllItems
                        };
        }

        /// <summary>
        /// Run commands for the process flow; none carry a Tag, so the handlers act on the current
        /// selection, branch, flow or project, not on a stored element.
        /// </summary>
        private ToolStripItem[] _CreateContextualRunPfdMenu()
        {
            ToolStripMenuItem tmiRunSelection =
                new ToolStripMenuItem(_MenuText("Contextual.RunSelected"));

            tmiRunSelection.AutoToolTip = false;
            tmiRunSelection.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tmiRunSelection.Click += OnProcessFlowRunSelection;

            ToolStripMenuItem tmiRunBranch =
                new ToolStripMenuItem(_MenuText("Contextual.RunBranch"));

            tmiRunBranch.AutoToolTip = false;
            tmiRunBranch.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tmiRunBranch.Click += OnProcessFlowRunBranch;

            ToolStripMenuItem tmiRunProcessFlow =
                new ToolStripMenuItem(_MenuText("Contextual.RunProcessFlow"));

            tmiRunProcessFlow.AutoToolTip = false;
            tmiRunProcessFlow.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tmiRunProcessFlow.Click += OnProcessFlowRun;

            ToolStripMenuItem tmiRunProject =
                new ToolStripMenuItem(_MenuText("Contextual.RunProject"));

            tmiRunProject.AutoToolTip = false;
            tmiRunProject.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tmiRunProject.Click += OnProcessFlowRunProject;

            return new ToolStripItem[]{tmiRunSelection,
                                          tmiRunBranch,
                                          tmiRunProcessFlow,
                                          _Separator,
                                          tmiRunProject};
        }

        /// <summary>
        /// Builds the fixed zoom choices from 25 to 200 percent, all sharing one click handler.
        /// </summary>
        private ToolStripItem[] _CreateContextualZoomMenu()
        {
            ToolStripMenuItem tmiZoom25 =
                new ToolStripMenuItem(_MenuText("Zoom25"));

            tmiZoom25.AutoToolTip = false;
            tmiZoom25.DisplayStyle = ToolStripItemDisplayStyle.Text;
            // Name carries the zoom percentage as text, such as "125", which gives the shared
            // OnContextSensitiveZoomClicked handler a value for each item apart from its localized
            // label.
            tmiZoom25.Name = "25";
            tmiZoom25.Click += OnContextSensitiveZoomClicked;

            ToolStripMenuItem tmiZoom50 =
                new ToolStripMenuItem(_MenuText("Zoom50"));

            tmiZoom50.AutoToolTip = false;
            tmiZoom50.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tmiZoom50.Name = "50";
            tmiZoom50.Click += OnContextSensitiveZoomClicked;

            ToolStripMenuItem tmiZoom75 =
                new ToolStripMenuItem(_MenuText("Zoom75"));

            tmiZoom75.AutoToolTip = false;
            tmiZoom75.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tmiZoom75.Name = "75";
            tmiZoom75.Click += OnContextSensitiveZoomClicked;

            ToolStripMenuItem tmiZoom100 =
                new ToolStripMenuItem(_MenuText("Zoom100"));

            tmiZoom100.AutoToolTip = false;
            tmiZoom100.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tmiZoom100.Name = "100";
            tmiZoom100.Click += OnContextSensitiveZoomClicked;

            ToolStripMenuItem tmiZoom125 =
                new ToolStripMenuItem(_MenuText("Zoom125"));

            tmiZoom125.AutoToolTip = false;
            tmiZoom125.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tmiZoom125.Name = "125";
            tmiZoom125.Click += OnContextSensitiveZoomClicked;

            ToolStripMenuItem tmiZoom150 =
                new ToolStripMenuItem(_MenuText("Zoom150"));

            tmiZoom150.AutoToolTip = false;
            tmiZoom150.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tmiZoom150.Name = "150";
            tmiZoom150.Click += OnContextSensitiveZoomClicked;

            ToolStripMenuItem tmiZoom200 =
                new ToolStripMenuItem(_MenuText("Zoom200"));

            tmiZoom200.AutoToolTip = false;
            tmiZoom200.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tmiZoom200.Name = "200";
            tmiZoom200.Click += OnContextSensitiveZoomClicked;

            return new ToolStripItem[]{tmiZoom25,
                                          tmiZoom50,
                                          tmiZoom75,
                                          tmiZoom100,
                                          tmiZoom125,
                                          tmiZoom150,
                                          tmiZoom200};
        }

        /// <summary>
        /// Properties commands for the current process flow and for the project; neither is tied to
        /// an element through Tag.
        /// </summary>
        private ToolStripItem[] _CreateContextualPropertiesMenu()
        {
            ToolStripMenuItem tmiProcessFlowProperties =
                new ToolStripMenuItem(_MenuText("Contextual.ProcessFlowProperties"));

            tmiProcessFlowProperties.AutoToolTip = false;
            tmiProcessFlowProperties.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tmiProcessFlowProperties.Click += OnProcessFlowProperties;

            ToolStripMenuItem tmiProjectProperties =
                new ToolStripMenuItem(_MenuText("Contextual.ProjectProperties"));

            tmiProjectProperties.AutoToolTip = false;
            tmiProjectProperties.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tmiProjectProperties.Click += OnFileProjectProperties;

            return new ToolStripItem[]
                        {
                            tmiProcessFlowProperties,
                            tmiProjectProperties
                        };
        }

        private void OnToolStripItemClicked(object sender,
            ToolStripItemClickedEventArgs e)
        {
            // [120470] The drop down button on the HTML wrapper is enabling
            // incorrectly when switching process flows.  This is occurring
            // because the Find Next button gets focus.  We will do a check
            // and see if the parent is this element, if it is not we will 
            // set the focus on the element
            ContentViewPanel contentViewPanel =
                ((ToolStrip)sender).Parent as ContentViewPanel;

            // Focus moves only when the toolbar sits in a ContentViewPanel whose element differs
            // from ActiveElement; the direct cast to ToolStrip means the handler expects only
            // ToolStrip senders.
            if ((contentViewPanel != null) &&
                (contentViewPanel.Element != this.ActiveElement))
            {
                contentViewPanel.View.Focus();
            }
        }

        /// <summary>
        /// Switches the report to normal layout. An already checked button does nothing, so
        /// choosing the current mode causes no reload.
        /// </summary>
        private void OnNormalReportView(object sender, EventArgs e)
        {
            ToolStripButton tmiNormalView = sender as ToolStripButton;

            if (!tmiNormalView.Checked)
            {
                // The button's Tag names the report element, and FindElementViewEx maps it to its
                // open panel; a missing panel ends the handler.
                ContentViewPanel panel = FindElementViewEx(tmiNormalView.Tag as
                    GARRETRA.EG.ProjectElements.Element);

                if (null != panel)
                {
                    GarretraReportView view = panel.View as GarretraReportView;

                    if (null != view)
                    {
                        view.ChangeReportView(GARRETRA.Report.Viewer.LayoutMode.Normal);
                    }

                    // After the layout change, OnGarretraReportPageViewChanged is called with the
                    // view so that anything tracking the page mode can update.
                    OnGarretraReportPageViewChanged(view, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Same as the normal-view handler, but selects page layout.
        /// </summary>
        private void OnPageReportView(object sender, EventArgs e)
        {
            ToolStripButton tmiPageView = sender as ToolStripButton;

            if (!tmiPageView.Checked)
            {
                ContentViewPanel panel = FindElementViewEx(tmiPageView.Tag as
                    GARRETRA.EG.ProjectElements.Element);

                if (null != panel)
                {
                    GarretraReportView view = panel.View as GarretraReportView;

                    if (null != view)
                    {
                        view.ChangeReportView(GARRETRA.Report.Viewer.LayoutMode.Page);
                    }

                    OnGarretraReportPageViewChanged(view, EventArgs.Empty);
                }
            }
        }

        private void OnCreateReport(object sender, EventArgs e)
        {
            // A Tag that is not an Element becomes null, which CreateReport turns into a new empty
            // report.
            CreateReport(((ToolStripItem)sender).Tag as GARRETRA.EG.ProjectElements.Element);
        }

        private void OnCreateReportSnapshot(object sender, EventArgs e)
        {
            CreateReportSnapshot(((ToolStripItem)sender).Tag as GARRETRA.EG.ProjectElements.Element);
        }

        /// <summary>
        /// A new report in the default process flow, opened: made of the result, a copy of the report, or empty (no element).
        /// </summary>
        private void CreateReport(GARRETRA.EG.ProjectElements.Element el)
        {
            CreateReport(el, false);
        }

        /// <summary>
        /// A new report snapshot in the default process flow, opened: made of the result, of the report's results, or empty.
        /// </summary>
        private void CreateReportSnapshot(GARRETRA.EG.ProjectElements.Element el)
        {
            CreateReport(el, true);
        }

        /// <summary>
        /// Adds a snapshot of the result or report to the project (the same as creating one).
        /// </summary>
        private void AddReportSnapshot(GARRETRA.EG.ProjectElements.Element el)
        {
            CreateReportSnapshot(el);
        }

        /// <summary>
        /// Shared by report and snapshot creation. A result source becomes the only item; a report
        /// source gives its style and each item that has a result; any other source, or null, gives
        /// an empty report. For a snapshot source labelled Sales with isSnapshot true,
        /// GetUniqueName gets "Sales" and the new snapshot copies Sales' style and result items.
        /// </summary>
        private void CreateReport(GARRETRA.EG.ProjectElements.Element source, bool isSnapshot)
        {
            ODSResult result = source as ODSResult;
            ReportBuilderElement original = source as ReportBuilderElement;
            GARRETRA.EG.ProjectElements.ContainerElement flow = GetDefaultProcessFlow();
            // Nothing is created without a default process flow, or when a result cannot be turned
            // into the requested kind; report sources are not checked this way.
            if (flow == null
                || (result != null && !(isSnapshot ? result.CanCreateReportSnapshot : result.CanCreateReport)))
            {
                return;
            }

            // A copy keeps the original's label, and a new report uses a fixed name by kind;
            // GetUniqueName then makes it distinct within the project.
            string label = original != null ? original.Label : (isSnapshot ? "Report Snapshot" : "Report");
            ReportBuilderElement report = new ReportBuilderElement(project.GetUniqueName(label), flow.ID, isSnapshot);
            if (result != null)
            {
                report.AddItem(result);
            }
            else if (original != null)
            {
                report.StyleReference = original.StyleReference;
                // Items without a result are skipped, so only the result items are copied into the
                // new report.
                foreach (ReportBuilderElement.ReportBuilderItem item in original.Items)
                {
                    if (item.ODSResult != null)
                    {
                        report.AddItem(item.ODSResult);
                    }
                }
            }
            // The report is added to the project before OpenElementView so the view is opened for
            // an element already in the project.
            project.AddElement(report);
            OpenElementView(report);
        }

        private void OnEditReportContents(object sender, EventArgs e)
        {
            // The null-conditional call makes each report command do nothing when ReportViewOf
            // finds no report view.
            ReportViewOf(sender)?.EditReportContents();
        }

        private void OnInsertText(object sender, EventArgs e)
        {
            ReportViewOf(sender)?.InsertText();
        }

        private void OnInsertImage(object sender, EventArgs e)
        {
            ReportViewOf(sender)?.InsertImage();
        }

        private void OnRemoveAllPageBreaks(object sender, EventArgs e)
        {
            ReportViewOf(sender)?.RemoveAllPageBreaks();
        }

        private void OnApplyReportStyleToAllItems(object sender, EventArgs e)
        {
            ReportViewOf(sender)?.ApplyReportStyleToAllItems();
        }

        private void OnHeaderAndFooter(object sender, EventArgs e)
        {
            ReportViewOf(sender)?.EditHeaderAndFooter();
        }

        /// <summary>
        /// Advanced reporting opens the report in the maker's report designer, another product that is not installed
        /// with this program: the report is shown as it is and the user is told.
        /// </summary>
        private void OnAdvancedReporting(object sender, EventArgs e)
        {
            // ReportViewOf is called for its effect of opening the report's view; its return value
            // is not used before the not-installed message.
            ReportViewOf(sender);
            ShowNotInstalled(sender);
        }

        /// <summary>
        /// The view of the report a report command works on (of the item, of its toolbar, else the active element),
        /// opened; null when there is no report.
        /// </summary>
        private GarretraReportView ReportViewOf(object sender)
        {
            // Starts at the clicked item and, at each level, takes the item's own Tag or else its
            // owner strip's Tag, then moves up through OwnerItem until an element is found. An
            // untagged Insert Text item inside a tagged drop-down button therefore resolves to the
            // button's element.
            GARRETRA.EG.ProjectElements.Element report = null;
            for (ToolStripItem item = sender as ToolStripItem; item != null && report == null; item = item.OwnerItem)
            {
                report = item.Tag as GARRETRA.EG.ProjectElements.Element
                    ?? (item.Owner == null ? null : item.Owner.Tag as GARRETRA.EG.ProjectElements.Element);
            }
            // Without a tagged item anywhere up the chain, the active element is used, and it need
            // not be a report.
            report = report ?? ActiveElement;
            if (report == null)
            {
                return null;
            }
            // The view is opened before the lookup so FindElementViewEx can find a panel; when
            // that panel's view is not a GarretraReportView, the result is null.
            OpenElementView(report);
            ContentViewPanel panel = FindElementViewEx(report);
            return panel == null ? null : panel.View as GarretraReportView;
        }

        /// <summary>
        /// Updates the run controls: every registered run button follows CanRunAllCode, and the
        /// process flow toolbar's Run item follows pcsFlowView.CanRunProject.
        /// </summary>
        private void UpdateContextSensitiveRun()
        {
            // process run buttons

            foreach(ToolStripItem item in this.lstContextRunButtons)
            {
                // The list can hold items whose menus are gone, so null and disposed entries are
                // skipped rather than removed.
                if(item != null
                    && !item.IsDisposed)
                {
                    item.Enabled = this.CanRunAllCode();
                }
            }

            // Without a process flow toolbar only the toolbar step is skipped; the listed buttons
            // have already been updated.
            if (tsProcessFlowToolStrip == null)
            {
                return;
            }

            // toolstrip run button

            ToolStripItem tsbRun = tsProcessFlowToolStrip.Items["Run"];
            // The toolbar item is found by its Name, "Run"; a toolbar without such an item leaves
            // nothing to update.
            if(tsbRun != null
                && !tsbRun.IsDisposed)
            {
                tsbRun.Enabled = this.pcsFlowView.CanRunProject;
            }
        }

        /// <summary>
        /// Sets every registered stop button to the given state, skipping null and disposed
        /// entries, just as the run update does.
        /// </summary>
        private void UpdateContextSensitiveStop(
            bool enabled)
        {
            foreach(ToolStripItem item in this.lstContextStopButtons)
            {
                if(item != null
                    && !item.IsDisposed)
                {
                    item.Enabled = enabled;
                }
            }
        }

        private void UpdateContextSensitiveConnectAndSelectServer()
        {
            // Connection controls are updated first, then the server selection items.
            UpdateContextSensitiveConnect();
            UpdateContextSensitiveSelectServer();
        }
    }
}
