/*
 * Builds the main form's File menu and its New, Open and Export submenus, and keeps the Recent
 * Projects and Recent Programs submenus in step with their most-recently-used lists.
 * _CreateFileMenuItems constructs every top-level entry, appends them to tsbFile in display order,
 * and only then calls the submenu builders, which fill the parent items it has just created. Each
 * entry takes its label from _MenuText using a dotted key and has its Click event wired to a form
 * handler. The two recent-item submenus start with a disabled placeholder. They are cleared and
 * rebuilt from projectMru or programFileMru every time they drop down, with each entry's MRU
 * object stored on its Tag for the click handler.
 */
using System;
using System.IO;
using System.Windows.Forms;
using GARRETRA.Shared;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.JalraLin
{
    public sealed partial class MainForm : Form
    {
        /// <summary>
        /// Creates the File->Export sub-menu entries
        /// </summary>
        private void _CreateFileExportMenuItems()
        {
            // Builds the five File->Export entries and appends them to tsiFileExport, which
            // _CreateFileMenuItems constructs before it calls this method. Labels come from
            // _MenuText keys under "File.Export.".
            this.tsiFileExportExport = new ToolStripMenuItem(_MenuText("File.Export.Export"));
            this.tsiFileExportExport.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.tsiFileExportExport.Name = "Export";
            this.tsiFileExportExport.Click += new System.EventHandler(this.OnFileExport);

            this.tsiFileExportExportAsStep = new ToolStripMenuItem(_MenuText("File.Export.ExportAsStep"));
            this.tsiFileExportExportAsStep.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            // Each icon is requested as a bitmap with SMALLIMAGESIZE as both width and height, so
            // every image in this menu is square and the same size.
            this.tsiFileExportExportAsStep.Image = GARRETRA.SharedImages.Images.GetIconAsBitmap(GARRETRA.SharedImages.Images.IMAGEID.GARRETRA_16X16_EXPORT_AS_STEP, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE);
            this.tsiFileExportExportAsStep.Name = "ExportAsStep";
            this.tsiFileExportExportAsStep.Click += new System.EventHandler(this.OnFileExportAsStep);

            // This separator is created here and added once, between the two single-item exports
            // and the two "all code" exports.
            this.tsiFileExportSeparator = new System.Windows.Forms.ToolStripSeparator();

            this.tsiFileExportExportAllCodeInFlow = new ToolStripMenuItem(_MenuText("File.Export.ExportAllCodeInFlow"));
            this.tsiFileExportExportAllCodeInFlow.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.tsiFileExportExportAllCodeInFlow.Name = "ExportAllCodeInFlow";
            this.tsiFileExportExportAllCodeInFlow.Click += new System.EventHandler(this.OnFileExportAllCodeInFlow);

            this.tsiFileExportExportAllCodeInProject = new ToolStripMenuItem(_MenuText("File.Export.ExportAllCodeInProject"));
            this.tsiFileExportExportAllCodeInProject.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileExportExportAllCodeInProject.Image = GARRETRA.SharedImages.Images.GetIconAsBitmap(GARRETRA.SharedImages.Images.IMAGEID.GARRETRA_16X16_EXPORT_ALL_CODE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE);
            this.tsiFileExportExportAllCodeInProject.Name = "ExportAllCodeInProject";
            this.tsiFileExportExportAllCodeInProject.Click += new System.EventHandler(this.OnFileExportAllCodeInProject);

            // The order of this array is the order shown in the submenu; adding an item means
            // placing it here as well as constructing it above.
            tsiFileExport.DropDownItems.AddRange(new ToolStripItem[] { tsiFileExportExport, tsiFileExportExportAsStep, tsiFileExportSeparator, 
                tsiFileExportExportAllCodeInFlow, tsiFileExportExportAllCodeInProject});
        }

        #region File Menu Creation Methods

        /// <summary>
        /// Creates the File menu entries.
        /// </summary>
        private void _CreateFileMenuItems()
        {
            // Constructs every top-level File entry first and adds them all to tsbFile in one
            // AddRange call near the end. New has no Click handler of its own and serves only as
            // the parent of the submenu built later.
            this.tsiFileNew = new ToolStripMenuItem(_MenuText("File.New"));
            this.tsiFileNew.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileNew.Image = GARRETRA.SharedImages.Images.GetIconAsBitmap(GARRETRA.SharedImages.Images.IMAGEID.GARRETRA_16X16_NEW_FILE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE);
            // New sub-menu items are initialized in _CreateFileNewMenuItems

            this.tsiFileOpen = new ToolStripMenuItem(_MenuText("File.Open"));
            this.tsiFileOpen.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileOpen.Image = GARRETRA.SharedImages.Images.GetIconAsBitmap(GARRETRA.SharedImages.Images.IMAGEID.GARRETRA_16X16_OPEN_FILE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE);
            // Open sub-menu items are initialized in _CreateFileOpenMenuItems

            this.tsiFileCloseProject = new ToolStripMenuItem(_MenuText("File.CloseProject"));
            // Text-only style means no image is requested for Close Project; its Click goes to
            // OnCloseProject.
            this.tsiFileCloseProject.DisplayStyle = ToolStripItemDisplayStyle.Text;
            // No image - this is a text-only menu item.
            this.tsiFileCloseProject.Name = "FileCloseProject";
            this.tsiFileCloseProject.Click += new System.EventHandler(this.OnCloseProject);

            this.tsiFileSave = new ToolStripMenuItem(_MenuText("File.Save"));
            this.tsiFileSave.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileSave.Image = GARRETRA.SharedImages.Images.GetIconAsBitmap(GARRETRA.SharedImages.Images.IMAGEID.GARRETRA_16X16_SAVE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE);
            this.tsiFileSave.Name = "FileSave";
            // Ctrl+Shift+S is bound to Save, while plain Ctrl+S (below) belongs to Save Project,
            // so the shorter chord saves the project rather than the single item.
            this.tsiFileSave.ShortcutKeys = Keys.Control | Keys.Shift
            | Keys.S;
            this.tsiFileSave.Click += new System.EventHandler(this.OnFileSave);

            this.tsiFileSaveProject = new ToolStripMenuItem(_MenuText("File.SaveProject"));
            this.tsiFileSaveProject.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileSaveProject.Image = GARRETRA.SharedImages.Images.GetIconAsBitmap(GARRETRA.SharedImages.Images.IMAGEID.GARRETRA_16X16_SAVE_ALL, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE);
            this.tsiFileSaveProject.Name = "FileSaveProject";
            // Ctrl+S runs OnFileSaveProject, the same handler as clicking this entry.
            this.tsiFileSaveProject.ShortcutKeys = Keys.Control | Keys.S;
            this.tsiFileSaveProject.Click += new System.EventHandler(this.OnFileSaveProject);

            this.tsiFileSaveProjectAs = new ToolStripMenuItem(_MenuText("File.SaveProjectAs"));
            this.tsiFileSaveProjectAs.DisplayStyle = ToolStripItemDisplayStyle.Text;
            // No image - this is a text-only menu item.
            this.tsiFileSaveProjectAs.Name = "FileSaveProjectAs";
            this.tsiFileSaveProjectAs.Click += new System.EventHandler(this.OnFileSaveProjectAs);

            this.tsiFileSaveAs = new ToolStripMenuItem(_MenuText("File.SaveAs"));
            this.tsiFileSaveAs.DisplayStyle = ToolStripItemDisplayStyle.Text;
            // No image - this is a text-only menu item.
            this.tsiFileSaveAs.Name = "FileSaveAs";
            this.tsiFileSaveAs.Click += new System.EventHandler(this.OnFileSaveAs);

            this.tsiFileSaveSeparator = new ToolStripSeparator();

            this.tsiFileImportData = new ToolStripMenuItem(_MenuText("File.ImportData"));
            this.tsiFileImportData.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            // Images here is the short form of GARRETRA.SharedImages.Images through the using
            // directive; it calls the same method as the fully qualified calls above.
            this.tsiFileImportData.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_IMPORT, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            // Name values need not match the field name or the displayed text and may contain
            // spaces, as "Import Data" does. Any lookup of these items by Name must use the exact
            // string set here.
            this.tsiFileImportData.Name = "Import Data";
            this.tsiFileImportData.Click += new System.EventHandler(this.OnFileImportData);

            // Run is handled by OnProcessFlowRunProject and Schedule (below) by
            // OnToolsScheduleProject, so these File entries do exactly what those handlers do.
            this.tsiFileRun = new ToolStripMenuItem(_MenuText("File.Run.Format"));
            this.tsiFileRun.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileRun.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_RUN, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileRun.Name = "Run Project";
            this.tsiFileRun.Click += new EventHandler(this.OnProcessFlowRunProject);

            this.tsiFileSchedule = new ToolStripMenuItem(_MenuText("File.Schedule.Format"));
            this.tsiFileSchedule.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.tsiFileSchedule.Name = "Schedule Project";
            this.tsiFileSchedule.Click += new EventHandler(this.OnToolsScheduleProject);

            this.tsiFileExport = new ToolStripMenuItem(_MenuText("File.Export"));
            this.tsiFileExport.DisplayStyle = ToolStripItemDisplayStyle.Text;
            // The Export sub-items are built once in _CreateFileExportMenuItems, but this
            // DropDownOpening handler runs every time the submenu is about to open, before it is
            // shown.
            this.tsiFileExport.DropDownOpening += new EventHandler(this._OnFileExportDropDownOpening);
            // No image - this is a text-only menu item.
            // Export sub-menu items are initialized in _CreateFileExportMenuItems

            this.tsiFileSendTo = new ToolStripMenuItem(_MenuText("File.SendTo"));
            // Send To gets no Click handler here; it only parents the items added by
            // _CreateFileSendToMenuItems.
            this.tsiFileSendTo.DisplayStyle = ToolStripItemDisplayStyle.Text;
            // No image - this is a text-only menu item.
            // Send To sub-menu items are initialized in _CreateFileSendToMenuItems

            this.tsiFilePublish = new ToolStripMenuItem(_MenuText("File.Publish"));
            this.tsiFilePublish.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFilePublish.Image = GARRETRA.SharedImages.Images.GetIconAsBitmap(GARRETRA.SharedImages.Images.IMAGEID.GARRETRA_16X16_PUBLISH_TO_WEB, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE);
            this.tsiFilePublish.Name = "FilePublish";
            // Clicking Publish runs OnShowPublishWizard.
            this.tsiFilePublish.Click += new System.EventHandler(this.OnShowPublishWizard);

            this.tsiFilePageSetup = new ToolStripMenuItem(_MenuText("File.PageSetup"));
            this.tsiFilePageSetup.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFilePageSetup.Image = GARRETRA.SharedImages.Images.GetIconAsBitmap(GARRETRA.SharedImages.Images.IMAGEID.GARRETRA_16X16_PAGE_SETUP, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE);
            // The Name "FilePrintSetup" differs from the field name tsiFilePageSetup and from the
            // "File.PageSetup" text key; code that finds this item by Name must use
            // "FilePrintSetup".
            this.tsiFilePageSetup.Name = "FilePrintSetup";
            this.tsiFilePageSetup.Click += new System.EventHandler(this.OnFilePageSetup);

            this.tsiFilePrintPreview = new ToolStripMenuItem(_MenuText("File.PrintPreview"));
            this.tsiFilePrintPreview.DisplayStyle = ToolStripItemDisplayStyle.Text;
            // No image - this is a text-only menu item.
            this.tsiFilePrintPreview.Name = "FilePrintPreview";
            this.tsiFilePrintPreview.Click += new System.EventHandler(this.OnFilePrintPreview);

            this.tsiFilePrint = new ToolStripMenuItem(_MenuText("File.Print"));
            this.tsiFilePrint.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFilePrint.Image = GARRETRA.SharedImages.Images.GetIconAsBitmap(GARRETRA.SharedImages.Images.IMAGEID.GARRETRA_16X16_PRINT, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE);
            this.tsiFilePrint.Name = "FilePrint";
            // Ctrl+P triggers OnFilePrint, the same as clicking the entry.
            this.tsiFilePrint.ShortcutKeys = Keys.Control | Keys.P;
            this.tsiFilePrint.Click += new System.EventHandler(this.OnFilePrint);

            this.tsiFilePrintSeparator = new ToolStripSeparator();

            this.tsiFileProjectProperties = new ToolStripMenuItem(_MenuText("File.ProjectProperties"));
            this.tsiFileProjectProperties.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileProjectProperties.Image = GARRETRA.SharedImages.Images.GetIconAsBitmap(GARRETRA.SharedImages.Images.IMAGEID.GARRETRA_16X16_PROPERTIES, GARRETRA.SharedImages.Images.SMALLIMAGESIZE, GARRETRA.SharedImages.Images.SMALLIMAGESIZE);
            // Project Properties, like New, Open, Export, Send To and the two recent submenus, is
            // given no Name, so it cannot be found by a Name lookup.
            this.tsiFileProjectProperties.Click += new System.EventHandler(this.OnFileProjectProperties);

            this.tsiFileRecentProjects = new ToolStripMenuItem(_MenuText("RecentProjects"));
            // The recent submenus' text keys carry no "File." prefix. Their contents are not built
            // here but rebuilt by these DropDownOpening handlers each time the submenu opens.
            this.tsiFileRecentProjects.DropDownOpening += new System.EventHandler(this.tsiFileRecentProjects_DropDownOpening);

            this.tsiFileRecentPrograms = new ToolStripMenuItem(_MenuText("RecentPrograms"));
            this.tsiFileRecentPrograms.DropDownOpening += new System.EventHandler(this.tsiFileRecentPrograms_DropDownOpening);

            // Each recent submenu gets a disabled "NoRecentItems" entry so it has a drop-down
            // before any MRU data is read. Two separate instances are needed because a
            // ToolStripItem can belong to only one item collection at a time. The first
            // DropDownOpening clears them out.
            ToolStripMenuItem noItems1 = new ToolStripMenuItem(_MenuText("NoRecentItems"));
            noItems1.Enabled = false;
            ToolStripMenuItem noItems2 = new ToolStripMenuItem(_MenuText("NoRecentItems"));
            noItems2.Enabled = false;
            this.tsiFileRecentProjects.DropDownItems.Add(noItems1);            
            this.tsiFileRecentPrograms.DropDownItems.Add(noItems2);

            this.tsiFileExit = new ToolStripMenuItem(_MenuText("File.Exit"));
            this.tsiFileExit.DisplayStyle = ToolStripItemDisplayStyle.Text;
            // No image - this is a text-only menu item.
            this.tsiFileExit.Name = "FileExit";
            this.tsiFileExit.Click += new System.EventHandler(this.OnFileExit);

            // The order of this array is the order shown in the File menu, from New at the top to
            // Exit at the bottom.
            tsbFile.DropDownItems.AddRange(new ToolStripItem[] 
			            { 
                            tsiFileNew, tsiFileOpen, tsiFileCloseProject, _Separator,
                            tsiFileSaveProject, tsiFileSaveProjectAs, tsiFileSave, tsiFileSaveAs, tsiFileSaveSeparator, tsiFileImportData,
                            tsiFileRun, tsiFileSchedule, tsiFileExport, tsiFileSendTo, tsiFilePublish, _Separator, 
                            tsiFilePageSetup, tsiFilePrintPreview, tsiFilePrint, tsiFilePrintSeparator, 
                            tsiFileProjectProperties, 
                            tsiFileRecentProjects, tsiFileRecentPrograms, tsiFileExit 
			            });

            // Each sub-builder adds to the DropDownItems of a parent created earlier in this
            // method (tsiFileNew, tsiFileOpen, tsiFileExport, tsiFileSendTo), so these calls must
            // stay after those constructions.
            _CreateFileNewMenuItems();
            _CreateFileOpenMenuItems();
            _CreateFileExportMenuItems();
            _CreateFileSendToMenuItems();
        }

        /// <summary>
        /// Creates the File->New sub-menu entries
        /// </summary>
        private void _CreateFileNewMenuItems()
        {
            // Builds the File->New entries and appends them to tsiFileNew. Each item's Name is set
            // separately from its label key, for example Program uses Name "FileNewCode" and runs
            // OnNewCode.
            this.tsiFileNewProject = new ToolStripMenuItem(_MenuText("File.New.Project"));
            this.tsiFileNewProject.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileNewProject.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_PROJECT, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileNewProject.Name = "FileNewProject";
            this.tsiFileNewProject.Click += new System.EventHandler(this.OnNewProject);

            this.tsiFileNewData = new ToolStripMenuItem(_MenuText("File.New.Data"));
            this.tsiFileNewData.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileNewData.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_DATA, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileNewData.Name = "FileNewData";
            this.tsiFileNewData.Click += new System.EventHandler(this.OnNewData);


            this.tsiFileNewProgram = new ToolStripMenuItem(_MenuText("File.New.Program"));
            this.tsiFileNewProgram.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileNewProgram.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_PROGRAM, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileNewProgram.Name = "FileNewCode";
            this.tsiFileNewProgram.Click += new System.EventHandler(this.OnNewCode);

            this.tsiFileNewReport = new ToolStripMenuItem(_MenuText("File.New.Report"));
            this.tsiFileNewReport.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileNewReport.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_REPORT, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileNewReport.Name = "FileNewReport";
            this.tsiFileNewReport.Click += new System.EventHandler(this.OnNewReport);

            this.tsiFileNewStoredProcess = new ToolStripMenuItem(_MenuText("File.New.StoredProcess"));
            this.tsiFileNewStoredProcess.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileNewStoredProcess.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_STORED_PROCESS, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileNewStoredProcess.Name = "Stored Process";
            // This entry's Name is "Stored Process", with a space, unlike the "File..." names used
            // by most other entries.
            this.tsiFileNewStoredProcess.Click += new System.EventHandler(this.OnFileNewStoredProcess);

            this.tsiFileNewNote = new ToolStripMenuItem(_MenuText("File.New.Note"));
            this.tsiFileNewNote.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileNewNote.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_NOTE, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileNewNote.Name = "FileNewNote";
            this.tsiFileNewNote.Click += new System.EventHandler(this.OnNewNote);


            this.tsiFileNewProcessFlow = new ToolStripMenuItem(_MenuText("File.New.ProcessFlow"));
            this.tsiFileNewProcessFlow.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileNewProcessFlow.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_PROCESS_FLOW, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileNewProcessFlow.Name = "Process Flow";
            this.tsiFileNewProcessFlow.Click += new System.EventHandler(this.OnFileNewProcessFlow);

            this.tsiFileNewOrderedList = new ToolStripMenuItem(_MenuText("File.New.OrderedList"));
            this.tsiFileNewOrderedList.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileNewOrderedList.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_ORDERED_LIST, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileNewOrderedList.Name = "ToolsOrderedList";
            // Ordered List sits under File->New, but its Name is "ToolsOrderedList" and it runs
            // OnCreateOrderedList.
            this.tsiFileNewOrderedList.Click += new System.EventHandler(this.OnCreateOrderedList);

            // Display order of the New submenu. Project comes first, then the data, program,
            // report and stored-process entries, then note, process flow and ordered list.
            this.tsiFileNew.DropDownItems.AddRange(new ToolStripItem[] 
			            { 
                            tsiFileNewProject, _Separator, tsiFileNewData, tsiFileNewProgram, tsiFileNewReport, 
                            tsiFileNewStoredProcess, _Separator, 
                            tsiFileNewNote, tsiFileNewProcessFlow, tsiFileNewOrderedList
			            });
        }

        /// <summary>
        /// Creates the File->Open sub-menu entries
        /// </summary>
        private void _CreateFileOpenMenuItems()
        {
            // Builds the File->Open entries and appends them to tsiFileOpen. Opening a project is
            // the one bound to Ctrl+O, and its Name is "FileOpen" rather than "FileOpenProject".
            this.tsiFileOpenProject = new ToolStripMenuItem(_MenuText("File.Open.Project"));
            this.tsiFileOpenProject.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileOpenProject.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_OPEN_PROJECT, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileOpenProject.Name = "FileOpen";
            this.tsiFileOpenProject.ShortcutKeys = Keys.Control | Keys.O;
            this.tsiFileOpenProject.Click += new System.EventHandler(this.OnFileOpenProject);

            this.tsiFileOpenData = new ToolStripMenuItem(_MenuText("File.Open.Data"));
            this.tsiFileOpenData.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileOpenData.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_OPEN_DATA, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileOpenData.Name = "FileOpenData";
            this.tsiFileOpenData.Click += new System.EventHandler(this.OnFileOpenData);

            this.tsiFileOpenProgram = new ToolStripMenuItem(_MenuText("File.Open.Program"));
            this.tsiFileOpenProgram.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileOpenProgram.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_OPEN_PROGRAM, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileOpenProgram.Name = "FileOpenCode";
            this.tsiFileOpenProgram.Click += new System.EventHandler(this.OnFileOpenCode);
            

            this.tsiFileOpenReport = new ToolStripMenuItem(_MenuText("File.Open.Report"));
            this.tsiFileOpenReport.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileOpenReport.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_OPEN_REPORT, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileOpenReport.Name = "FileOpenReport";
            this.tsiFileOpenReport.Click += new System.EventHandler(this.OnFileOpenReport);

            this.tsiFileOpenStoredProcess = new ToolStripMenuItem(_MenuText("File.Open.StoredProcess"));
            this.tsiFileOpenStoredProcess.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileOpenStoredProcess.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_OPEN_STORED_PROCESS, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileOpenStoredProcess.Name = "FileOpenStoredProcess";
            this.tsiFileOpenStoredProcess.Click += new System.EventHandler(this.OnFileOpenStoredProcess);

            this.tsiFileOpenOlapCube = new ToolStripMenuItem(_MenuText("File.Open.OlapCube"));
            this.tsiFileOpenOlapCube.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileOpenOlapCube.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_OPEN_OLAP, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileOpenOlapCube.Name = "OLAP Cube";
            // The OLAP, information map, Exchange, OLEDB and ODBC entries each run their own
            // OnFileOpen... handler and use Names with spaces or capitals that differ from their
            // fields.
            this.tsiFileOpenOlapCube.Click += new System.EventHandler(this.OnFileOpenOLAPCube);

            this.tsiFileOpenInformationMap = new ToolStripMenuItem(_MenuText("File.Open.InformationMap"));
            this.tsiFileOpenInformationMap.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileOpenInformationMap.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_OPEN_INFOMAP, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileOpenInformationMap.Name = "Information Map";
            this.tsiFileOpenInformationMap.Click += new System.EventHandler(this.OnFileOpenInfomap);

            this.tsiFileOpenExchange = new ToolStripMenuItem(_MenuText("File.Open.Exchange"));
            this.tsiFileOpenExchange.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileOpenExchange.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_OPEN_EXCHANGE, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileOpenExchange.Name = "Exchange";
            this.tsiFileOpenExchange.Click += new System.EventHandler(this.OnFileOpenFromExchange);

            this.tsiFileOpenOledb = new ToolStripMenuItem(_MenuText("File.Open.Oledb"));
            this.tsiFileOpenOledb.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileOpenOledb.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_OPEN_OLEDB, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileOpenOledb.Name = "OLEDB";
            this.tsiFileOpenOledb.Click += new System.EventHandler(this.OnFileOpenFromOLEDB);

            this.tsiFileOpenOdbc = new ToolStripMenuItem(_MenuText("File.Open.Odbc"));
            this.tsiFileOpenOdbc.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.tsiFileOpenOdbc.Image = Images.GetIconAsBitmap(Images.IMAGEID.GARRETRA_16X16_OPEN_ODBC, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
            this.tsiFileOpenOdbc.Name = "ODBC";
            this.tsiFileOpenOdbc.Click += new EventHandler(this.OnFileOpenFromODBC);

            this.tsiFileOpenOther = new ToolStripMenuItem(_MenuText("File.Open.Other"));
            this.tsiFileOpenOther.DisplayStyle = ToolStripItemDisplayStyle.Text;
            // No image - this is a text-only menu item.
            this.tsiFileOpenOther.Name = "Local file";
            // The last Open entry is text-only and carries the Name "Local file"; its Click runs
            // OnFileOpenOther.
            this.tsiFileOpenOther.Click += new System.EventHandler(this.OnFileOpenOther);

            // Display order of the Open submenu, with Other placed last.
            this.tsiFileOpen.DropDownItems.AddRange(new ToolStripItem[] 
            { 
               tsiFileOpenProject, _Separator, tsiFileOpenData, tsiFileOpenProgram, _Separator, tsiFileOpenReport, tsiFileOpenStoredProcess,
               tsiFileOpenOlapCube, tsiFileOpenInformationMap, tsiFileOpenExchange, tsiFileOpenOledb, tsiFileOpenOdbc, 
               _Separator, tsiFileOpenOther
            });
        }

        #endregion File Menu Creation Methods

        #region Recent Items Menu Methods

        /// <summary>
        /// Rebuilds the File->Recent Projects sub-menu from the project MRU list.
        /// </summary>
        private void _CreateFileRecentProjectItems()
        {
            // Clears the placeholder or the entries from the previous opening, so that repeated
            // openings never stack duplicates and the list reflects projectMru as it is now.
            tsiFileRecentProjects.DropDownItems.Clear();

            // An empty MRU list falls through to the else branch, which restores a single disabled
            // "NoRecentItems" entry.
            if (projectMru.Count > 0)
            {
                // The numbering starts at 1 and increases only when an entry is actually added,
                // because the skip below happens before index++. Skipped entries leave no gaps: if
                // the second of three entries fails, the others are numbered 1 and 2.
                int index = 1;
                foreach (GARRETRA.Shared.DNADecoder decoder in projectMru.FileList)
                {
                    string fullPath = null;
                    FileInfo fileInfo = null;
                    // Reading DisplayName or building the FileInfo can throw, for example on a
                    // null, empty or malformed path. The catch-all drops that entry. If every
                    // entry fails, the submenu ends up with no items and no placeholder.
                    try
                    {
                        fullPath = decoder.DisplayName;
                        fileInfo = new FileInfo(fullPath);
                    }
                    catch
                    {
                        // Entries that are not valid paths are skipped.
                        continue;
                    }

                    // Only the file name is shown, capped at 50 characters. A 60-character name
                    // keeps its first 47 characters plus "...", giving 50, while a name of exactly
                    // 50 is left whole.
                    string shortName = fileInfo.Name;
                    if (shortName.Length > 50)
                        shortName = shortName.Substring(0, 47) + "...";
                    // A single "&" in a menu label marks a mnemonic, so doubling it makes
                    // "a&b.egp" display literally as "a&b.egp". This runs after truncation, so the
                    // displayed length stays within 50.
                    shortName = shortName.Replace("&", "&&");

                    // The leading "&" makes the index digit the mnemonic. Index 1 with "a&&b.egp"
                    // yields "&1 a&&b.egp", shown as "1 a&b.egp" with 1 underlined. From 10 onward
                    // only the first digit is underlined.
                    ToolStripMenuItem recentItem = new ToolStripMenuItem(string.Format("&{0} {1}", index++, shortName));
                    recentItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
                    // The MRU entry itself rides on Tag, so OnFileMruClick can recover which entry
                    // was clicked from the sender rather than from the label text.
                    recentItem.Tag = decoder;
                    recentItem.Click += new System.EventHandler(this.OnFileMruClick);
                    // The label shows only the file name, while the tooltip carries the full path
                    // from DisplayName so entries with the same name in different folders can
                    // still be told apart.
                    if (!string.IsNullOrEmpty(fullPath))
                        recentItem.ToolTipText = fullPath;

                    tsiFileRecentProjects.DropDownItems.Add(recentItem);
                }
            }
            else
            {
                // This is the same disabled placeholder that _CreateFileMenuItems puts in at
                // start-up, re-created because Clear above removed the previous one.
                ToolStripMenuItem noItems = new ToolStripMenuItem(_MenuText("NoRecentItems"));
                noItems.Enabled = false;
                tsiFileRecentProjects.DropDownItems.Add(noItems);
            }
        }

        /// <summary>
        /// Runs on every opening of Recent Projects, so any change to projectMru since the last
        /// showing is picked up without other code updating the menu.
        /// </summary>
        private void tsiFileRecentProjects_DropDownOpening(object sender, EventArgs e)
        {
            _CreateFileRecentProjectItems();
        }

        /// <summary>
        /// Runs on every opening of Recent Programs and rebuilds it from programFileMru in the same
        /// way.
        /// </summary>
        private void tsiFileRecentPrograms_DropDownOpening(object sender, EventArgs e)
        {
            _CreateFileRecentProgramItems();
        }

        /// <summary>
        /// Rebuilds the File->Recent Programs sub-menu from the program MRU list.
        /// </summary>
        private void _CreateFileRecentProgramItems()
        {
            // Mirrors _CreateFileRecentProjectItems step for step. The only differences are the
            // source list, programFileMru, the target submenu, and the click handler
            // OnFileProgramMruClick; the two methods must be changed together to stay consistent.
            tsiFileRecentPrograms.DropDownItems.Clear();

            if (programFileMru.Count > 0)
            {
                int index = 1;
                foreach (GARRETRA.Shared.DNADecoder decoder in programFileMru.FileList)
                {
                    string fullPath = null;
                    FileInfo fileInfo = null;
                    // As with projects, an entry whose DisplayName or path cannot be turned into a
                    // FileInfo is skipped and does not use up a number.
                    try
                    {
                        fullPath = decoder.DisplayName;
                        fileInfo = new FileInfo(fullPath);
                    }
                    catch
                    {
                        // Entries that are not valid paths are skipped.
                        continue;
                    }

                    // Same limits as for projects: at most 50 characters, with 47 characters plus
                    // "..." when longer, and "&" doubled afterwards.
                    string shortName = fileInfo.Name;
                    if (shortName.Length > 50)
                        shortName = shortName.Substring(0, 47) + "...";
                    shortName = shortName.Replace("&", "&&");

                    ToolStripMenuItem recentItem = new ToolStripMenuItem(string.Format("&{0} {1}", index++, shortName));
                    recentItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
                    recentItem.Tag = decoder;
                    // Program entries go to OnFileProgramMruClick rather than OnFileMruClick, each
                    // reading its decoder back from Tag.
                    recentItem.Click += new System.EventHandler(this.OnFileProgramMruClick);
                    if (!string.IsNullOrEmpty(fullPath))
                        recentItem.ToolTipText = fullPath;

                    tsiFileRecentPrograms.DropDownItems.Add(recentItem);
                }
            }
            else
            {
                // An empty programFileMru gets back the disabled placeholder, matching the
                // start-up state.
                ToolStripMenuItem noItems = new ToolStripMenuItem(_MenuText("NoRecentItems"));
                noItems.Enabled = false;
                tsiFileRecentPrograms.DropDownItems.Add(noItems);
            }
        }

        #endregion Recent Items Menu Methods
    }
}
