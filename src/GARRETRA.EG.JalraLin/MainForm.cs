/*
 * Main window of the application: this part declares its menus, toolbars, docking panels, task
 * identifiers and Win32 imports, and manages the central content area. The content area is a
 * static list of ContentPanel tiles, and every instance of the form shares it. The add, lookup and
 * selection paths each create the first tile lazily through InitializeContentArea when that list
 * is empty. Adding views to a tile goes through CloseAllElementViews first and stops if it returns
 * false. Afterwards, the other tiles are adjusted so they do not keep showing the same view or a
 * stale copy of the same element. ResetWindowTiling rebuilds the list down to the process-flow
 * tile plus one empty tile before handing the current orientation to ConfigureWindowTiles.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;
using GARRETRA.Shared;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.EG.ProjectElementViews;
using GARRETRA.EG.Utilities;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.Options;
using GARRETRA.EG.Controls;
using GARRETRA.EG.Controls.EGProjectTreeView;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.SDS.Views;
using GARRETRA.EG.DataAccess;
using GARRETRA.EG.DataAccess.Credentials;
using GARRETRA.EG.SDS.Dialogs;
using GARRETRA.Shared.FileSelectionDialogs;
using GARRETRA.Shared.AddIns;
using log4net;

namespace GARRETRA.EG.JalraLin
{
	public sealed partial class MainForm: System.Windows.Forms.Form
	{
        private const string SETTINGS_FILE_NAME = "Settings.xml";
        private const string ACTIVETABS_FILE_NAME = "ActiveTabs.xml";
        private const string MAINFORM_TAG = "MainForm";
        /// <summary>
        /// Message id of the Win32 WM_SETREDRAW message, meant for the SendMessage imports below,
        /// where wParam 0 turns a window's painting off and 1 turns it back on.
        /// </summary>
        private const int WM_SETREDRAW = 11;
        /// <summary>
        /// Flag bits for RedrawWindow. Being single bits they combine with |, e.g. RDW_UPDATENOW |
        /// RDW_INVALIDATE | RDW_ALLCHILDREN = 256 + 1 + 128 = 385, which invalidates a window and
        /// its children and repaints them at once.
        /// </summary>
        private const int RDW_UPDATENOW = 256;
        private const int RDW_INVALIDATE = 1;
        private const int RDW_ALLCHILDREN = 128;

        /// <summary>
        /// One logger for the whole type, named after MainForm and shared by every instance because
        /// it is static.
        /// </summary>
        internal static readonly ILog _logger = LogManager.GetLogger(typeof(MainForm));

        /// <summary>The tiles of the content area, in the order they are laid out.</summary>
        internal static readonly List<ContentPanel> AllContentPanels = new List<ContentPanel>();

        internal System.Resources.ResourceManager resMessages;

        /// <summary>
        /// Re-created as an empty list each time InitializeContentArea runs, so any items gathered
        /// earlier are dropped when the content area is rebuilt from nothing.
        /// </summary>
        private List<ToolStripItem> m_ContentHeaderDropDownMenu;

        private ContentPanel m_LastUsedContentPanel;

		#region Class variables
		private GARRETRA.EG.Options.EGOptions options;
        private Settings settings;
        private ProjectCollection project;
        private AddInRegistry taskReg;
		private MRU projectMru;
		private MRU programFileMru;
		private DockingManager dockingManager;
		private Size lastNormalSize;
		private Point lastNormalLocation;
		private FormWindowState  lastNonMinimizedWindowState;
		private string lastFileOpenDialogLocation;
		private GARRETRA.EG.ProjectElements.Element activeContainer;
		private GARRETRA.EG.ProjectElements.Element m_ActiveData;
        private GARRETRA.EG.ProjectElements.Element m_LastElementOnF4;
        private GARRETRA.EG.ProjectElements.Element m_LastBaseElementOnF4;
        private GARRETRA.EG.ProjectElements.Element activeElement;
        private EGStatusBar m_StatusBar;
        private bool _weArePromptingSoDontMakeABlockingCallIntoBrokerExclamation = false;
		#endregion

		#region Controls
		private ProjectTreeView prjTreeView;
		private ServerTreeView serverView;
        private FilteredTreeViewCtl garretraFolderView;
        private TaskStatusView taskStatusView;
        private TaskListView taskListView;
        private ProcessFlowView pcsFlowView;
        private PromptsListView promptsListView;
        #endregion

        #region Guids

        // these GUIDs reference the different data tasks, and creating
        // these variables allow us to select the relevant data task 
        // from the list.

        Guid createImportGuid;
        Guid openInfomapGuid;
        Guid dataAppendTableGuid;
        Guid dataQueryBuilderGuid;
        Guid dataFilterSortGuid;

        private List<TaskListView.StandardTaskEntry> m_stdDataTasks;
        #endregion

        #region Variables
        private SplitContainer DockPanelLeft;
        private Splitter SplitterLeft;
        private Splitter SplitterRight;
        private SplitContainer DockPanelRight;
        /// <summary>
        /// Center split container; its Panel1 receives the first tile created by
        /// InitializeContentArea.
        /// </summary>
        private SplitContainer DockPanelCenter;
        private ContentViewPanel m_ProcessFlowViewPanel;

        private ToolStrip AutoHideToolStripLeft;
        private ToolStrip AutoHideToolStripRight;
        private ToolStrip tsProcessFlowToolStrip;
        private ToolStrip tsProjectLogToolStrip;
        private GARRETRA.EG.Utilities.EGProjectRecoveryManager m_ProjectRecoveryManager;
        private bool m_bIntentionallyUsingNullProvider = false;
        private string _lastNewDataServer;
        private string _lastNewDataLibrary;

        Timer projectRecoveryTimer;
        private bool _inProjectRecovery;

        private bool _appLoaded;
        private bool _exitImmediately;
        private bool _WeHaveAlreadyShownWarningAboutDefaultServer = false;
        private string taskLoadError;
        /// <summary>
        /// Read by ResetWindowTiling: Single only re-shows the process flow, while any other value
        /// rebuilds the tile list and is passed on to ConfigureWindowTiles.
        /// </summary>
        private WindowTileOrientation m_WindowTileOrientation;
        private bool m_OpenTemplateManager;
        private GARRETRA.EG.ProjectElementViews.EnhancedEditorView _lastChildWindowEnhancedEditorView;
        #endregion

        #region Menu including sub items
        private EGMainMenuStrip msMainMenu;

        private ToolStripMenuItem tsbFile;
        private ToolStripMenuItem tsbEdit;
        private ToolStripMenuItem tsbView;
        private ToolStripMenuItem tsbTasks;
        private ToolStripMenuItem tsbProgram;
        private ToolStripMenuItem tsbTools;
        private ToolStripMenuItem tsbHelp;

        private ToolStripMenuItem tsbTopLevelAddins;

        private ToolStripDropDownButton tsbNew;
        private ToolStripDropDownButton tsbOpen;
        private ToolStripButton tsbSaveProject;
        private ToolStripButton tsbPrint;
        private ToolStripButton tsbCut;
        private ToolStripButton tsbCopy;
        private ToolStripButton tsbPaste;
        private ToolStripButton tsbDelete;
        private ToolStripButton tsbUndo;
        private ToolStripButton tsbRedo;
        private ToolStripDropDownButton tsbWorkspaceLayout;
        private ToolStripSplitButton tsbProcessFlow;

        private ToolStripMenuItem tsiNewProject;
        private ToolStripMenuItem tsiNewData;
        private ToolStripMenuItem tsiNewProgram;
        private ToolStripMenuItem tsiNewReport;
        private ToolStripMenuItem tsiNewStoredProcess;
        private ToolStripMenuItem tsiNewNote;
        private ToolStripMenuItem tsiNewProcessFlow;
        private ToolStripMenuItem tsiNewOrderedList;

        private ToolStripMenuItem tsiOpenProject;
        private ToolStripMenuItem tsiOpenData;
        private ToolStripMenuItem tsiOpenProgram;
        private ToolStripMenuItem tsiOpenReport;
        private ToolStripMenuItem tsiOpenStoredProcess;
        private ToolStripMenuItem tsiOpenOlapCube;
        private ToolStripMenuItem tsiOpenInformationMap;
        private ToolStripMenuItem tsiOpenExchange;
        private ToolStripMenuItem tsiOpenOledb;
        private ToolStripMenuItem tsiOpenOdbc;
        private ToolStripMenuItem tsiOpenOther;

        private ToolStripMenuItem tsiTileSingle;
        private ToolStripMenuItem tsiTileSideBySide;
        private ToolStripMenuItem tsiTileStacked;

        // File Menu
        private ToolStripMenuItem tsiFileNew;
        private ToolStripMenuItem tsiFileOpen;
        private ToolStripMenuItem tsiFileCloseProject;
        private ToolStripMenuItem tsiFileSave;
        private ToolStripMenuItem tsiFileSaveProject;
        private ToolStripMenuItem tsiFileSaveProjectAs;
        private ToolStripMenuItem tsiFileSaveAs;
        private ToolStripSeparator tsiFileSaveSeparator;
        private ToolStripMenuItem tsiFileImportData;
        private ToolStripMenuItem tsiFileRun;
        private ToolStripMenuItem tsiFileSchedule;
        private ToolStripMenuItem tsiFileExport;
        private ToolStripMenuItem tsiFileSendTo;
        private ToolStripMenuItem tsiFilePublish;
        private ToolStripMenuItem tsiFilePageSetup;
        private ToolStripMenuItem tsiFilePrintPreview;
        private ToolStripMenuItem tsiFilePrint;
        private ToolStripSeparator tsiFilePrintSeparator;
        private ToolStripMenuItem tsiFileProjectProperties;
        private ToolStripMenuItem tsiFileRecentProjects;
        private ToolStripMenuItem tsiFileRecentPrograms;
        private ToolStripMenuItem tsiFileExit;

        private ToolStripMenuItem tsiFileNewProject;
        private ToolStripMenuItem tsiFileNewData;
        private ToolStripMenuItem tsiFileNewProgram;
        private ToolStripMenuItem tsiFileNewReport;
        private ToolStripMenuItem tsiFileNewStoredProcess;
        private ToolStripMenuItem tsiFileNewNote;
        private ToolStripMenuItem tsiFileNewProcessFlow;
        private ToolStripMenuItem tsiFileNewOrderedList;

        private ToolStripMenuItem tsiFileOpenProject;
        private ToolStripMenuItem tsiFileOpenData;
        private ToolStripMenuItem tsiFileOpenProgram;
        private ToolStripMenuItem tsiFileOpenReport;
        private ToolStripMenuItem tsiFileOpenStoredProcess;
        private ToolStripMenuItem tsiFileOpenOlapCube;
        private ToolStripMenuItem tsiFileOpenInformationMap;
        private ToolStripMenuItem tsiFileOpenExchange;
        private ToolStripMenuItem tsiFileOpenOledb;
        private ToolStripMenuItem tsiFileOpenOdbc;
        private ToolStripMenuItem tsiFileOpenOther;

        private ToolStripMenuItem tsiFileExportExport;
        private ToolStripMenuItem tsiFileExportExportAsStep;
        private ToolStripSeparator tsiFileExportSeparator;
        private ToolStripMenuItem tsiFileExportExportAllCodeInFlow;
        private ToolStripMenuItem tsiFileExportExportAllCodeInProject;

        private ToolStripMenuItem tsiFileSendToSendProjectAsEmail;
        private ToolStripSeparator tsiFileSendToSeparator2;
        private ToolStripMenuItem tsiFileSendToEmail;
        private ToolStripMenuItem tsiFileSendToEmailAsStep;
        private ToolStripSeparator tsiFileSendToSeparator;
        private ToolStripMenuItem tsiFileSendToWord;
        private ToolStripMenuItem tsiFileSendToExcel;
        private ToolStripMenuItem tsiFileSendToPowerPoint;
        private ToolStripMenuItem tsiFileSendToSystemViewer;
        private ToolStripMenuItem tsiFileSendToJmp;

        // Edit Menu
        private ToolStripMenuItem tsiEditUndo;
        private ToolStripMenuItem tsiEditRedo;
        private ToolStripMenuItem tsiEditCut;
        private ToolStripMenuItem tsiEditCopy;
        private ToolStripMenuItem tsiEditPaste;
        private ToolStripMenuItem tsiEditDelete;
        private ToolStripMenuItem tsiEditSelectAll;
        private ToolStripMenuItem tsiEditFormatCode;
        private ToolStripMenuItem tsiEditExportAsHtml;
        private ToolStripMenuItem tsiEditExpandAll;
        private ToolStripMenuItem tsiEditCollapseAll;
        private ToolStripMenuItem tsiEditFind;
        private ToolStripMenuItem tsiEditReplace;
        private ToolStripMenuItem tsiEditProtectData;
        private ToolStripMenuItem tsiEditRows;
        private ToolStripMenuItem tsiEditColumns;
        private ToolStripMenuItem tsiEditGoTo;
        private ToolStripMenuItem tsiEditCondition;

        private ToolStripMenuItem tsiEditRowsInsert;
        private ToolStripMenuItem tsiEditRowsAppend;
        private ToolStripMenuItem tsiEditRowsHide;
        private ToolStripMenuItem tsiEditRowsShow;
        private ToolStripMenuItem tsiEditRowsHold;
        private ToolStripMenuItem tsiEditRowsFree;
        private ToolStripMenuItem tsiEditRowsHeight;

        private ToolStripMenuItem tsiEditColumnsInsert;
        private ToolStripMenuItem tsiEditColumnsHide;
        private ToolStripMenuItem tsiEditColumnsShow;
        private ToolStripMenuItem tsiEditColumnsHold;
        private ToolStripMenuItem tsiEditColumnsFree;
        private ToolStripMenuItem tsiEditColumnsWidth;

        private ToolStripMenuItem tsiEditConditionAdd;
        private ToolStripMenuItem tsiEditConditionEdit;
        private ToolStripMenuItem tsiEditConditionRemove;

        // View Menu
        private ToolStripMenuItem tsiViewMaximizeWorkspace;
        private ToolStripMenuItem tsiViewWorkspaceLayout;
        private ToolStripMenuItem tsiViewProject;
        private ToolStripMenuItem tsiViewProcessFlow;
        private ToolStripMenuItem tsiViewTaskList;
        private ToolStripMenuItem tsiViewGarretraFolders;
        private ToolStripMenuItem tsiViewServerList;

        private ToolStripMenuItem tsiViewMacroVariables;
        private ToolStripMenuItem tsiViewLog;
        private ToolStripMenuItem tsiViewTaskStatus;

        private ToolStripMenuItem tsiViewWorkspaceSingle;
        private ToolStripMenuItem tsiViewWorkspaceStacked;
        private ToolStripMenuItem tsiViewWorkspaceSideBySide;

        // Data Tasks
        private ToolStripMenuItem tsiTasksData;
        private ToolStripMenuItem tsiTasksDescribe;
        private ToolStripMenuItem tsiTasksGraph;
        private ToolStripMenuItem tsiTasksAnova;
        private ToolStripMenuItem tsiTasksRegression;
        private ToolStripMenuItem tsiTasksMultivariate;
        private ToolStripMenuItem tsiTasksSurvival;
        private ToolStripMenuItem tsiTasksCapability;
        private ToolStripMenuItem tsiTasksControlCharts;

        private ToolStripMenuItem tsiTasksParetoCharts;
        private ToolStripMenuItem tsiTasksTimeSeries;
        private ToolStripMenuItem tsiTasksDataMining;
        private ToolStripMenuItem tsiTasksOlap;
        private ToolStripMenuItem tsiTasksTaskTemplates;
        private ToolStripMenuItem tsiTasksDataFilter;
        private ToolStripMenuItem tsiTasksDataAdvancedQuery;
        private ToolStripMenuItem tsiTasksDataAppendTable;


        // OLAP Tasks
        private ToolStripMenuItem tsiTasksOlapCurrentView;
        private ToolStripMenuItem tsiTasksOlapNewView;
        private ToolStripMenuItem tsiTasksOlapTable;
        private ToolStripMenuItem tsiTasksOlapBarChart;
        private ToolStripMenuItem tsiTasksOlapLineChart;
        private ToolStripMenuItem tsiTasksOlapPieChart;
        private ToolStripMenuItem tsiTasksOlapAreaChart;
        private ToolStripMenuItem tsiTasksOlapTileChart;
        private ToolStripMenuItem tsiTasksOlapScatterPlotChart;
        private ToolStripMenuItem tsiTasksOlapIntelligentChart;
        private ToolStripMenuItem tsiTasksOlapExplorer;
        private ToolStripMenuItem tsiTasksOlapESRIMap;

        private ToolStripMenuItem tsiTasksOlapDesynchronizeViews;
        private ToolStripMenuItem tsiTasksOlapSynchronizeViews;
        private ToolStripMenuItem tsiTasksOlapTileViews;
        private ToolStripMenuItem tsiTasksOlapTabViews;

        private ToolStripMenuItem tsiTasksOlapBack;
        private ToolStripMenuItem tsiTasksOlapForward;

        private ToolStripMenuItem tsiTasksOlapEditView;
        private ToolStripMenuItem tsiTasksOlapEditViewViewEditor;
        private ToolStripMenuItem tsiTasksOlapEditViewMDXEditor;

        private ToolStripMenuItem tsiTasksOlapSort;
        private ToolStripMenuItem tsiTasksOlapPivot;

        private ToolStripMenuItem tsiTasksOlapReport;
        private ToolStripMenuItem tsiTasksOlapCreateReportSnapshot;
        private ToolStripMenuItem tsiTasksOlapSaveAsReport;

        private ToolStripMenuItem tsiTasksOlapCreateSlice;
        private ToolStripMenuItem tsiTasksOlapViewOptions;

        private ToolStripMenuItem tsiTasksOlapDataDimensions;
        private ToolStripMenuItem tsiTasksOlapCustomizedItemsAndSets;
        private ToolStripMenuItem tsiTasksOlapFilters;
        private ToolStripMenuItem tsiTasksOlapConditionalHighlights;
        private ToolStripMenuItem tsiTasksOlapBookmarks;
        private ToolStripMenuItem tsiTasksOlapHolder; // This 'fake' item is just to ensure that OLAP Tasks are not null


       // Other Tasks
        private ToolStripMenuItem tsiTasksTemplateManager;


		// Program Menu
        private ToolStripMenuItem tsiProgramNewProgram;
        private ToolStripMenuItem tsiProgramOpenProgram;
        private ToolStripMenuItem tsiProgramRun;
        private ToolStripMenuItem tsiProgramRunSelection;
        private ToolStripMenuItem tsiProgramStop;
        private ToolStripMenuItem tsiProgramSelectServer;
        private ToolStripMenuItem tsiProgramMacros;
        private ToolStripMenuItem tsiProgramAddAbbreviation;
        private ToolStripMenuItem tsiProgramShowKeyboardBindings;
        private ToolStripMenuItem tsiProgramSplit;
        private ToolStripMenuItem tsiProgramEditorOptions;

		private ToolStripMenuItem tsiProgramAnalyze;
		private ToolStripMenuItem tsiProgramAnalyzeFlow;
		private ToolStripMenuItem tsiProgramAnalyzeGrid;

		private ToolStripMenuItem tsiProgramMacrosRecordNew;
		private ToolStripMenuItem tsiProgramMacrosStopRecording;
		private ToolStripMenuItem tsiProgramMacrosRunMacros;
		private ToolStripMenuItem tsiProgramMacrosMacros;

        private ToolStripMenuItem tsiProgramSplitNone;
        private ToolStripMenuItem tsiProgramSplitSideBySide;
        private ToolStripMenuItem tsiProgramSplitStacked;
        private ToolStripMenuItem tsiProgramSplitBoth;

        // Tools Menu
        private ToolStripMenuItem tsiToolsAddIn;
        private ToolStripMenuItem tsiToolsStyleManager;
        private ToolStripMenuItem tsiToolsCreateHtmlDocument;
        private ToolStripMenuItem tsiToolsEGExplorer;
        private ToolStripMenuItem tsiToolsProjectMaintenance;
        private ToolStripMenuItem tsiToolsViewOpenData;
        private ToolStripMenuItem tsiToolsOptions;
        private ToolStripMenuItem tsiToolsAddInManager;

        // Help Menu
        private ToolStripMenuItem tsiHelpEGHelp;
        private ToolStripMenuItem tsiHelpSyntaxHelp;
        private ToolStripMenuItem tsiHelpTutorial;
        private ToolStripMenuItem tsiHelpWeb;
        private ToolStripMenuItem tsiHelpAbout;

        private ToolStripMenuItem tsiHelpWebEGHome;
        private ToolStripMenuItem tsiHelpWebEGSupport;
        private ToolStripMenuItem tsiHelpWebStatLibrary;
        private ToolStripMenuItem tsiHelpWebTechSupport;
        private ToolStripMenuItem tsiHelpWebFeedback;
        private ToolStripMenuItem tsiHelpWebUpdates;
        private ToolStripMenuItem tsiHelpWebHotfixes;
        private ToolStripMenuItem tsiHelpWebGarretraHome;
        #endregion

        /// <summary>
        /// Stays null until the first _MenuText call fills it from MenuStrings, after which every
        /// lookup reuses the same manager.
        /// </summary>
        private System.Resources.ResourceManager _Resources;
        private Element m_iActiveElement;
        private IEditCommands m_iEditCommands;
        private ICodeCommands m_iCodeCommands;
        private IPrintCommands m_iPrintCommands;
        private ISendToCommands m_iSendToCommands;
        private IDataCommands m_iDataCommands;
        private IMDDBCommands m_iMDDBCommands;
        private Librarian m_Librarian;

        /// <summary>The text of a menu, tool bar or tab item, by its dotted key ("File.New.Project").</summary>
        private string _MenuText(string key)
        {
            // Lazy set-up, so the resource manager is fetched once on first use rather than when
            // the form is built.
            if (_Resources == null)
            {
                _Resources = MenuStrings.ResourceManager;
            }
            // GetString yields null for a key that has no entry; falling back to the key shows
            // e.g. "File.New.Project" on the menu instead of a blank item, which keeps a missing
            // string visible and the item still usable.
            return _Resources.GetString(key) ?? key;
        }

        /// <summary>A new separator on every read: one separator cannot sit in two places.</summary>
        private ToolStripSeparator _Separator
        {
            // Because nothing is cached, reading _Separator twice while building one menu gives
            // two distinct objects, and each can be added to its own menu position.
            get { return new ToolStripSeparator(); }
        }

        #region Native methods
        /// <summary>
        /// Sequential layout keeps the four 32-bit fields in declaration order so the struct
        /// matches the Win32 RECT that the imports below read and fill.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            /// <summary>
            /// Right and Bottom are edges, not sizes: a window from Left 10 to Right 110 is 110 -
            /// 10 = 100 pixels wide.
            /// </summary>
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Overload with plain int wParam/lParam and an IntPtr result, convenient for messages such
        /// as WM_SETREDRAW whose arguments are small numbers.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// Same SendMessage entry point with IntPtr arguments, so handles or pointers pass at full
        /// pointer width; it differs from the overload above in parameter types, so C# picks it by
        /// the arguments given.
        /// </summary>
        [DllImport("user32", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Redraws part or all of a window; lprcUpdate is passed by reference and flags take the
        /// RDW_ values declared above.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RedrawWindow")]
        private static extern bool RedrawWindow(IntPtr hWnd, [In] ref RECT lprcUpdate, IntPtr hrgnUpdate, uint flags);

        /// <summary>
        /// Fills the RECT with the window's bounds in screen coordinates and returns nonzero on
        /// success.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetWindowRect")]
        private static extern int GetWindowRect(IntPtr hwnd, ref RECT lpRect);

        /// <summary>
        /// Takes a window out of the clipboard viewer chain; hWndNext must be the handle that
        /// SetClipboardViewer returned for that window, or the chain is broken for the windows
        /// after it.
        /// </summary>
        [DllImport("user32", EntryPoint = "ChangeClipboardChain")]
        private static extern int ChangeClipboardChain(IntPtr hWnd, IntPtr hWndNext);

        /// <summary>
        /// Adds the window to the clipboard viewer chain and returns the next viewer in the chain
        /// (possibly zero), which the caller has to keep for forwarding messages and for
        /// ChangeClipboardChain.
        /// </summary>
        [DllImport("user32", EntryPoint = "SetClipboardViewer")]
        private static extern IntPtr SetClipboardViewer(IntPtr hWnd);
        #endregion

        #region Content area
        /// <summary>
        /// Builds the first tile: a fresh drop-down list, one new tile docked into the center panel
        /// and registered in AllContentPanels. Its callers in this part run it only while the list
        /// is empty. It does not clear AllContentPanels, so calling it with tiles present would
        /// append another tile.
        /// </summary>
        private void InitializeContentArea()
        {
            m_ContentHeaderDropDownMenu = new List<ToolStripItem>();
            ContentPanel panel = CreateNewWindowTile();
            DockPanelCenter.Panel1.Controls.Add(panel);
            AllContentPanels.Add(panel);
        }

        /// <summary>
        /// Shows one view panel in the given tile and returns whether it was shown. It returns
        /// false for a null view or when the tile's current views could not be closed.
        /// </summary>
        private bool AddToContentArea(ContentPanel cPanel, ContentViewPanel viewPanel, GARRETRA.EG.ProjectElements.Element baseElement)
        {
            if (viewPanel == null)
                return false;

            // Layout of the whole form is held while views are swapped; the finally block resumes
            // it and refreshes the close buttons on every path that gets past the null check,
            // including a refused close.
            this.SuspendLayout();
            try
            {
                // The first view of a session may arrive before any tile exists, so one is created
                // on demand here.
                if (AllContentPanels.Count == 0)
                    InitializeContentArea();

                // The new view is displayed only after CloseAllElementViews reports success, so a
                // refused close leaves the tile showing what it showed before.
                if (CloseAllElementViews(cPanel))
                {
                    cPanel.DisplayViewPanel(viewPanel, baseElement);
                    // Any other tile whose active view is this same panel is made to
                    // CycleTab(true), so no two tiles keep the same view panel active after it
                    // moves into cPanel.
                    foreach (ContentPanel panel in AllContentPanels)
                    {
                        if (cPanel != panel && panel.ActiveViewPanel == viewPanel)
                            panel.CycleTab(true);
                    }
                    return true;
                }
            }
            finally
            {
                this.ResumeLayout();
                ApplyCloseButtonOnTiledWindows();
            }
            return false;
        }

        /// <summary>
        /// Shows a set of view panels for one base element in the given tile, selecting the one at
        /// selectIndex, and returns false for an empty list or a refused close.
        /// </summary>
        private bool AddToContentArea(ContentPanel cPanel, List<ContentViewPanel> viewPanels, GARRETRA.EG.ProjectElements.Element baseElement, int selectIndex)
        {
            if (viewPanels.Count == 0)
                return false;

            // Runs before the try block, so when the list is empty no layout is suspended and the
            // close buttons are not refreshed; a refused close inside the try still reaches the
            // finally block.
            if (AllContentPanels.Count == 0)
                InitializeContentArea();

            // Only the target tile's layout is suspended here, not the whole form as in the
            // single-view overload.
            cPanel.SuspendLayout();
            try
            {
                if (!CloseAllElementViews(cPanel))
                    return false;
                cPanel.DisplayViewPanels(viewPanels, baseElement, selectIndex);

                // Other tiles showing the same base element (compared by reference, so with a null
                // baseElement any tile without one also matches) are rebuilt from cPanel so their
                // tab set matches the new one.
                foreach (ContentPanel panel in AllContentPanels)
                {
                    if (cPanel != panel && panel.BaseElement == baseElement)
                    {
                        try
                        {
                            panel.SuspendLayout();
                            // The other tile's active view is saved before its views are closed
                            // and restored after CopyFrom, so it keeps showing the tab it had;
                            // e.g. a tile on "Log" stays on "Log" even if cPanel selected index 0.
                            ContentViewPanel activeView = panel.ActiveViewPanel;
                            CloseAllElementViews(panel);
                            panel.CopyFrom(cPanel);
                            panel.ActiveViewPanel = activeView;
                        }
                        finally
                        {
                            panel.ResumeLayout();
                        }
                    }
                }
            }
            finally
            {
                cPanel.ResumeLayout();
                ApplyCloseButtonOnTiledWindows();
            }
            return true;
        }

        /// <summary>
        /// Linear search that returns the first tile containing the view, or null when no tile
        /// holds it, so callers must handle null.
        /// </summary>
        private ContentPanel GetContentPanelForView(ContentViewPanel cvp)
        {
            foreach (ContentPanel panel in AllContentPanels)
            {
                if (panel.Contains(cvp))
                    return panel;
            }
            return null;
        }

        /// <summary>
        /// Tile that new content goes to: the first tile that reports SelectedWorkspace, otherwise
        /// the last tile. With three tiles and none flagged it returns index 2. Reading it can
        /// create the first tile as a side effect.
        /// </summary>
        private ContentPanel SelectedWorkspace
        {
            get
            {
                if (AllContentPanels.Count == 0)
                    InitializeContentArea();

                foreach (ContentPanel panel in AllContentPanels)
                {
                    if (panel.SelectedWorkspace)
                        return panel;
                }
                return AllContentPanels[AllContentPanels.Count - 1];
            }
        }

        /// <summary>
        /// Returns the content area to its default: a single-tile orientation only re-shows the
        /// process flow, while any other orientation keeps just the process-flow tile plus one
        /// empty tile and reapplies the current orientation.
        /// </summary>
        private void ResetWindowTiling()
        {
            if (m_WindowTileOrientation == WindowTileOrientation.Single)
            {
                ShowProcessFlow();
                return;
            }

            // Stays 0 when no tile has visible panels containing the process flow, so the first
            // tile is then kept as the flow tile.
            int flowIndex = 0;
            for (int i = 0; i < AllContentPanels.Count; i++)
            {
                // The visible-panel count is checked first, so a tile is picked only while it is
                // actually showing something.
                if (AllContentPanels[i].VisiblePanels.Count > 0 && AllContentPanels[i].ContainsProcessFlow)
                {
                    flowIndex = i;
                    break;
                }
            }

            ContentPanel flowPanel = AllContentPanels[flowIndex];
            // Every other tile is dropped from the list here. Only flowPanel is kept and put back
            // after the new empty tile is added.
            AllContentPanels.Clear();
            ContentPanel emptyPanel = CreateNewWindowTile();
            emptyPanel.DisplayViewPanel(new EmptyContentViewPanel(), null);
            AllContentPanels.Add(emptyPanel);
            // The flow tile keeps its side. With flowIndex 0 the list becomes [flow, empty]; with
            // flowIndex 1 the empty tile sits at 0 and the flow tile is inserted at 1, giving
            // [empty, flow].
            AllContentPanels.Insert(flowIndex, flowPanel);
            // The process flow is shown in the kept tile before the tiles are laid out again for
            // the stored orientation.
            ShowProcessFlow(flowPanel);
            ConfigureWindowTiles(m_WindowTileOrientation);
        }

        /// <summary>
        /// Menu handler that passes the single-tile orientation to ConfigureWindowTiles; the two
        /// handlers below do the same with side-by-side and stacked.
        /// </summary>
        private void OnWindowTileSingle(object sender, EventArgs e)
        {
            ConfigureWindowTiles(WindowTileOrientation.Single);
        }

        private void OnWindowTileSideBySide(object sender, EventArgs e)
        {
            ConfigureWindowTiles(WindowTileOrientation.SideBySide);
        }

        private void OnWindowTileStacked(object sender, EventArgs e)
        {
            ConfigureWindowTiles(WindowTileOrientation.Stacked);
        }
        #endregion
    }
}
