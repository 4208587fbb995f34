/*
 * Builds and starts up the application's main window. The constructor loads options, add-ins,
 * resources, folders, help and the broker, then creates the dock views and lays out the form,
 * status bar, menus and each view before a DockingManager takes the views over. Work that needs a
 * running message loop waits for the first idle: the MRU lists, the repository connection, a new
 * project and any recovered projects, after which uiDone is signalled. ActiveElement and
 * ActiveData track the selection, the current input data and the active container, which
 * ActiveData's fallback relies on. ConnectToRepository chooses and connects a metadata provider
 * and falls back to the Null Provider when no connection results, while the credential handlers
 * answer login requests, marshalling to the UI thread when needed. Exit detaches the static
 * template handlers and the clipboard chain, then saves the MRU lists, options and settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using log4net;
using Microsoft.Win32;
using GARRETRA.Shared;
using GARRETRA.Shared.FileSelectionDialogs;
using GARRETRA.SharedImages;
using GARRETRAInterop;
using GARRETRA.EG.DataAccess.Credentials;
using GARRETRA.EG.DataAccess.Credentials.Forms;
using GARRETRA.EG.SDS.Model;
using GARRETRA.EG.SDS.Dialogs;
using GARRETRA.EG.SDS.Dialogs.ProfileManager;
using GARRETRA.EG.SDS.Model.Proxies;
using GARRETRA.SharedPrompting;
using GARRETRA.EG.Controls;
using GARRETRA.EG.Controls.Parameters;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.SDS;
using GARRETRA.EG.SDS.Metadata;
using GARRETRA.EG.SDS.Util;
using GARRETRA.EG.SDS.Views;
using GARRETRA.Shared.AddIns;
using GARRETRA.EG.DataAccess.OpenDialogs;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.JalraLin.Localization;
using GARRETRA.EG.JalraLin.Utilities;
using GARRETRA.EG.Utilities;
using GARRETRA.EG.StoredProcessAuthoring;
using GARRETRA.EG.Options;


namespace GARRETRA.EG.JalraLin
{
    /// <summary>
    /// The main form for the application.
    /// </summary>
    sealed public partial class MainForm : Form
    {
        private ToolStripSeparator m_ContentMruSeparator = new ToolStripSeparator();
        private WeakReferenceList<ToolStripItem> lstContextStopButtons = new WeakReferenceList<ToolStripItem>();
        private WeakReferenceList<ToolStripItem> lstContextRunButtons = new WeakReferenceList<ToolStripItem>();
        private WeakReferenceList<ToolStripButton> lsContextConnectButton = new WeakReferenceList<ToolStripButton>();
        private WeakReferenceList<ToolStripDropDownButton> lstContextSelectServerButton = new WeakReferenceList<ToolStripDropDownButton>();
        private string m_LastActiveElementID = string.Empty;
        /// <summary>
        /// The capacity of 25 only presizes the list; it does not limit how many panels can be
        /// cached.
        /// </summary>
        private List<ContentViewPanel> m_CachedViewPanels = new List<ContentViewPanel>(25);
        private DatasetCopy _datasetCopyProxy = new DatasetCopy();
        private string appName = string.Empty;
        private System.Drawing.Printing.PrinterSettings printerSettings = new System.Drawing.Printing.PrinterSettings();
        /// <summary>
        /// Full path of the settings file inside the shared application data folder, computed once
        /// when the form is constructed.
        /// </summary>
        private string eguideSettingsFile = Path.Combine(SharedEnvironment.ApplicationDataFolder, SettingsFile.EGuideSettings);
        private List<Element> lstOfNewDataAddedToQuery = new List<Element>();
        private bool promptToBeDeleted = true;
        /// <summary>
        /// Starts unsignalled and is set only at the end of the first-idle startup. A thread
        /// waiting on it therefore resumes only after the MRU lists, the repository connection and
        /// the first project are in place.
        /// </summary>
        private ManualResetEvent uiDone = new ManualResetEvent(false);
        private object _credentialDialogLock = new object();
        /// <summary>
        /// Handle of the next window in the Windows clipboard viewer chain, as returned by
        /// SetClipboardViewer. It is passed back to ChangeClipboardChain at exit. It stays zero
        /// when chaining is turned off.
        /// </summary>
        private IntPtr m_NextClipboardViewerHandle = IntPtr.Zero;
        private bool m_ClipboardChainEnabled = true;

        /// <summary>
        /// The data element currently used as input. Falls back to the first available
        /// input of the project, preferring one in the active container.
        /// </summary>
        public Element ActiveData
        {
            get
            {
                // A disposed element counts as no data, so the cached value is rebuilt from the
                // project's available inputs.
                if (m_ActiveData == null || m_ActiveData.IsDisposed)
                {
                    // Clears the cache first, so a disposed element is never returned when there
                    // is no project or no input.
                    ActiveData = null;
                    if (project != null)
                    {
                        List<ITaskInput> inputs = project.GetAvailableInput();
                        if (inputs != null && inputs.Count > 0)
                        {
                            // With a single input, or with no active container to prefer, the
                            // first input is taken directly.
                            if (inputs.Count == 1 || activeContainer == null)
                            {
                                ActiveData = inputs[0] as Element;
                            }
                            else
                            {
                                // Takes the first input whose Container equals the active
                                // container's ID. For example, with inputs A in C1, B in C2 and C
                                // in C2, and C2 active, B is chosen.
                                foreach (ITaskInput input in inputs)
                                {
                                    Element data = input as Element;
                                    if (data != null && data.Container == activeContainer.ID)
                                    {
                                        ActiveData = data;
                                        break;
                                    }
                                }

                                // No input lies in the active container, so the first input is
                                // used, as in the single-input case.
                                if (m_ActiveData == null)
                                {
                                    ActiveData = inputs[0] as Element;
                                }
                            }
                        }
                    }
                }
                return m_ActiveData;
            }
            set
            {
                // Only elements that can be input data are kept. Anything else, including null,
                // clears the cache, so the next get recomputes a fallback from the project.
                m_ActiveData = value is ICanBeInputData ? value : null;
            }
        }

        /// <summary>
        /// The element currently selected. Setting it also updates the active data
        /// and the active container.
        /// </summary>
        public Element ActiveElement
        {
            get
            {
                // A disposed selection reads as null instead of handing out a dead element.
                if (activeElement != null && !activeElement.IsDisposed)
                {
                    return activeElement;
                }
                return null;
            }
            set
            {
                activeElement = value;
                // Reading ActiveData here runs its getter, which may first pick a fallback input.
                // The assignment is skipped when that value already is the newly selected element.
                if (activeElement is ICanBeInputData && !ReferenceEquals(ActiveData, activeElement))
                {
                    ActiveData = activeElement;
                }

                // A selected container becomes the active container itself, and no parent
                // container is looked up.
                if (activeElement is ContainerElement)
                {
                    activeContainer = activeElement;
                    return;
                }

                // For other elements, the active container changes only when their container is a
                // ContainerElement. Otherwise, and when null is selected, the previous active
                // container is kept.
                if (activeElement != null)
                {
                    Element container = activeElement.GetContainer();
                    if (container is ContainerElement)
                    {
                        activeContainer = container;
                    }
                }
            }
        }

        /// <summary>
        /// The order of steps matters. Options are loaded first because later steps read them, such
        /// as the prompts list's column-label setting. LoadResources sets appName before the status
        /// bar and views receive it. CreateViews must run before the Initialize...View calls and
        /// the DockingManager, which use those view objects.
        /// </summary>
        public MainForm(EGOptions startupOptions)
        {
            // AutoFlush sends each trace write to its listeners at once instead of buffering it.
            System.Diagnostics.Trace.AutoFlush = true;
            _logger.Debug("MainForm.MainForm() - Entering");

            // Handle Task Templates Task Pane Utilities Callbacks
            TaskTemplateUtilities.CreateTemplateBasedOnTaskInProject += TaskTemplateUtilities_CreateTemplateBasedOnTaskInProject;

            TaskTemplateUtilities.OpenTemplateManager += TaskTemplateUtilities_OpenTemplateManager;
            TaskTemplateUtilities.SetTemplateManager += TaskTemplateUtilities_SetTemplateManager;

            TaskTemplateUtilities.TemplateFolderModified += TaskTemplateUtilities_TemplatesModified;
            TaskTemplateUtilities.IsTemplateAuthorized += TaskTemplateUtilities_IsTemplateAuthorized;


            LoadOptions(startupOptions);
            InitializeAddInRegistry();

            LoadResources();

            CreateFolders();
            InitializeOnlineHelp();
            InitializeBroker();
            // Set right after InitializeBroker, so the broker uses the UI culture of the thread
            // that builds the form.
            Broker.UICulture = Thread.CurrentThread.CurrentUICulture;

            CreateViews();
            // Startup that needs the window shown is deferred to the first Idle event, and the
            // exit handler saves state.
            Application.ApplicationExit += OnApplicationExit;
            Application.Idle += HandleFirstApplicationIdle;

            _logger.Debug("MainForm.MainForm() - Calling InitializeComponent().");
            // InitializeComponent creates the dock panels, auto-hide strips and splitters that are
            // later passed to the DockingManager.
            InitializeComponent();

            // Set the form icon
            Icon = Images.GetIcon(Images.IMAGEID.PROJECT_IMAGE_INDEX, 32, 32);

            // KeyPreview lets the form receive key presses before the focused child control does.
            KeyPreview = true;
            KeyDown += OnMainFormKeyDown;
            FormClosing += OnMainFormClosing;

            InitializeContentArea();

            InitializeStatusBar();

            _logger.Debug("MainForm.MainForm() - Calling CreateMainMenu().");
            CreateMainMenu();

            InitializeStdOpenTasks();
            InitializeTaskStatusView();
            InitializeProjectTreeView();
            InitializeProcessFlowView();
            InitializeTaskListView();
            InitializePromptsListView();
            InitializeServerView();
            InitializeGarretraFolderView();

            // The splash screen closes once every view is configured, but before docking and the
            // first-idle startup.
            CloseSplashScreen();

            App.mainform = this;

            UpdateRepositoryInEGEnvironment();

            dockingManager = new DockingManager(
                this.DockPanelLeft,
                this.DockPanelCenter,
                this.DockPanelRight,
                this.AutoHideToolStripLeft,
                this.AutoHideToolStripRight,
                this.SplitterLeft,
                this.SplitterRight);
            // The docking manager receives the six dock views only after each has been initialized
            // above.
            dockingManager.InitializeViews(prjTreeView, taskListView, garretraFolderView, serverView, taskStatusView, promptsListView);

            // Load main form layout
            LoadMainFormPosition();

            // Enable clipboard chaining unless it is turned off in the configuration.
            string enableClipboardChain = System.Configuration.ConfigurationManager.AppSettings["EnableClipboardChain"];
            // Any value other than the exact lowercase string "false", including a missing key
            // (null), keeps chaining on. For example, "False" still enables it.
            m_ClipboardChainEnabled = enableClipboardChain != "false";
            if (m_ClipboardChainEnabled == true)
            {
                // Reading Handle creates the window handle if it does not exist yet. The next
                // viewer's handle returned here is kept so the chain can be repaired at exit.
                this.m_NextClipboardViewerHandle = SetClipboardViewer(this.Handle);
            }

            _logger.Debug("MainForm.MainForm() - Leaving");
        }

        private void OnMainFormKeyDown(object sender, KeyEventArgs e)
        {
        }

        // The window closes (File > Exit too) only once its project is closed, which asks to save the changes.
        private void OnMainFormClosing(object sender, FormClosingEventArgs e)
        {
            // When CloseProject returns false, the close is cancelled and the window stays open
            // with its project.
            e.Cancel = !CloseProject();
        }

        // The start-up work that needs the window on the screen: runs once, when the message loop first idles.
        private void HandleFirstApplicationIdle(object sender, EventArgs e)
        {
            // Detached before doing any work, so this runs only once although Idle fires every
            // time the message queue empties.
            Application.Idle -= HandleFirstApplicationIdle;

            LoadProjectMRU();
            LoadProgramFileMRU();
            // A null provider lets ConnectToRepository choose one from App.ProfileToOpen. It must
            // therefore run before that value is cleared on the next line.
            ConnectToRepository(null);
            // The profile named on the command line is for the start only.
            App.ProfileToOpen = string.Empty;
            // The new empty project opens first. Each project offered for recovery is then opened
            // in turn through OpenExistingProject.
            OpenNewProject();
            foreach (DNADecoder recovered in m_ProjectRecoveryManager.OfferRecovery(this))
            {
                OpenExistingProject(recovered);
            }
            ReportTaskLoadErrors();

            // uiDone is signalled and _appLoaded set only after all startup work. An exit
            // requested during startup is honoured only at this point.
            uiDone.Set();
            _appLoaded = true;
            if (_exitImmediately)
            {
                Close();
            }
        }

        // Keeps what the user set up for the next session.
        private void OnApplicationExit(object sender, EventArgs e)
        {
            // Detached first so the handler runs once.
            Application.ApplicationExit -= OnApplicationExit;

            // TaskTemplateUtilities events are static, so the handlers attached in the constructor
            // would keep this form referenced. All five are removed here.
            TaskTemplateUtilities.CreateTemplateBasedOnTaskInProject -= TaskTemplateUtilities_CreateTemplateBasedOnTaskInProject;
            TaskTemplateUtilities.OpenTemplateManager -= TaskTemplateUtilities_OpenTemplateManager;
            TaskTemplateUtilities.SetTemplateManager -= TaskTemplateUtilities_SetTemplateManager;
            TaskTemplateUtilities.TemplateFolderModified -= TaskTemplateUtilities_TemplatesModified;
            TaskTemplateUtilities.IsTemplateAuthorized -= TaskTemplateUtilities_IsTemplateAuthorized;

            if (m_ClipboardChainEnabled)
            {
                // Runs only when the constructor joined the chain. It links this window's
                // predecessor to m_NextClipboardViewerHandle.
                ChangeClipboardChain(this.Handle, m_NextClipboardViewerHandle);
            }

            // Closing the window closed the project (and its recovery) already, unless it failed to close.
            if (project != null)
            {
                // A project is still open only when closing it failed, so its recovery is switched
                // off here.
                DisableProjectRecovery();
            }
            // The MRU lists, options and settings are saved after the project is closed.
            SaveProjectMRU();
            SaveProgramFileMRU();
            SaveOptions();
            SaveSettings();
        }

        private void OnHelpRequested(object sender, HelpEventArgs e)
        {
            // All seven views send their help requests here.
            OnShowHelp(sender, e);
            // Marking the request handled keeps it from passing on to parent controls, so help
            // opens once.
            e.Handled = true;
        }

        private void ShowProcessFlow()
        {
            // Shows the flow in the workspace that is currently selected.
            ShowProcessFlow(this.SelectedWorkspace);
        }

        private void ShowProcessFlow(ContentPanel contentArea)
        {
            // Layout is resumed in the finally block, which also runs on the early return below.
            SuspendLayout();

            string headerText = SR.GetString("ProcessFlowViewLabel");

            try
            {
                // A TopLevelControl means the flow view is already hosted in a window, so it is
                // only relabelled and focused. The finally block still refreshes the tab header
                // and the drop-down.
                if (pcsFlowView.TopLevelControl != null)
                {
                    // The flow shown may be another one now: name it on its tab.
                    if (pcsFlowView.ActiveFlow != null)
                        m_ProcessFlowViewPanel.Label = pcsFlowView.ActiveFlow.Label;
                    pcsFlowView.Focus();
                    return;
                }

                // Records the workspace's base element and the selected element at the time the
                // flow is shown.
                m_LastBaseElementOnF4 = SelectedWorkspace.BaseElement;
                m_LastElementOnF4 = ActiveElement;

                // The header takes the active flow's label, else the active container's label,
                // else the default view label.
                if (pcsFlowView.ActiveFlow != null)
                {
                    headerText = pcsFlowView.ActiveFlow.Label;
                }
                else if (pcsFlowView.ActiveContainer != null)
                {
                    headerText = pcsFlowView.ActiveContainer.Label;

                    // redirect from root to dataflow if it is the root container because the tab will only show the dataflow for this case
                    if (pcsFlowView.ActiveContainer.Type == ElementType.ROOT && project.ContainerList.Count > 0)
                    {
                        // For example, with the root active and Flow1 first in ContainerList, the
                        // header reads "Flow1".
                        headerText = project.ContainerList[0].Label;
                    }
                }

                // The panel and its toolbar are created once, with their handlers registered once.
                // Later calls only relabel and re-add the same panel.
                if (m_ProcessFlowViewPanel == null)
                {
                    Icon processFlowIcon = Images.GetIcon(Images.IMAGEID.PROCESS_FLOW, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
                    tsProcessFlowToolStrip = CreateToolStripForProcessFlow();
                    m_ProcessFlowViewPanel = new ContentViewPanel(pcsFlowView, tsProcessFlowToolStrip, headerText, processFlowIcon);
                    // Register event handlers.
                    m_ProcessFlowViewPanel.ElementActivated += OnElementActivated;
                    m_ProcessFlowViewPanel.Closed += OnContentViewPanelClosed;
                }
                else
                {
                    // Reset the panel's label to set its corresponding tab's label.
                    m_ProcessFlowViewPanel.Label = headerText;
                }

                AddToContentArea(contentArea, m_ProcessFlowViewPanel, null);
            }
            finally
            {
                ResumeLayout();
                // Update the process flow's label (on the tab), after they've had a chance to update.
                ContentPanel panel = GetContentPanelForView(m_ProcessFlowViewPanel);
                if (panel != null)
                {
                    if (pcsFlowView.ActiveFlow != null)
                        panel.HeaderText = pcsFlowView.ActiveFlow.Label;
                    else
                        panel.HeaderText = headerText;
                }

                // Runs on every path, including the early return, so the drop-down always reflects
                // the current flow.
                _UpdateProcessFlowDropDown();
            }
        }

        private static void CreateFolders()
        {
            _logger.Debug("MainForm.CreateFolders() - Initializing folders.");
            SharedEnvironment.InitializeFolders();
        }

        private static void InitializeOnlineHelp()
        {
            _logger.Debug("MainForm.InitializeOnlineHelp() - Configuring Online Help");
            // The help file and alias file are looked up in the shared help folder. Syntax help
            // uses a separate file.
            OnlineHelp.ConfigureOnlineHelp("JalraLin.chm", SharedEnvironment.HelpFolder, "HelpIDs.alias");
            OnlineHelp.SyntaxHelpFileName = "common.chm";
        }

        private void LoadResources()
        {
            _logger.Debug("MainForm.LoadResources() - Creating resource managers");
            // Messages are read from the resources of the assembly that contains EGMessageBox.
            resMessages = new System.Resources.ResourceManager(
                "GARRETRA.EG.Utilities.Messages",
                System.Reflection.Assembly.GetAssembly(typeof(EGMessageBox)));

            _logger.Debug("MainForm.LoadResources() - Loading AppName.");
            // appName is the caption used by message boxes and views, so it must be loaded before
            // those views are set up.
            appName = SR.GetString("AppName");
        }

        private void InitializeAddInRegistry()
        {
            // A load error is returned through taskLoadError rather than thrown. The registry is
            // then handed to ProjectCollection, so projects created later use it.
            taskReg = AddInRegistry.ConstructAddInRegistry(GARRETRA.Shared.AddIns.ApplicationName.ENTERPRISE_GUIDE, _logger, out taskLoadError);
            _logger.Debug("MainForm.InitializeAddInRegistry() - Telling project collection about task registry.");
            ProjectCollection.AddInReg = taskReg;
        }

        private void CreateViews()
        {
            _logger.Debug("MainForm.CreateViews() - Creating Views.");

            serverView = new ServerTreeView();
            prjTreeView = new ProjectTreeView();
            // The two App flags passed here are fixed when the view is built.
            garretraFolderView = new FilteredTreeViewCtl(App.EnableInfoMaps, App.ReportsFromOMFolders);
            garretraFolderView.ShowSpecialOMContent = true;
            taskListView = new TaskListView();
            pcsFlowView = new ProcessFlowView();
            taskStatusView = new TaskStatusView();
            promptsListView = new PromptsListView();

            _logger.Debug("MainForm.CreateViews() - Creating panels for views.");

            // Force early creation so later calls to IsHandleCreated return true.
            prjTreeView.CreateControl();
            pcsFlowView.CreateControl();
            promptsListView.CreateControl();

            // Set the component names
            serverView.Name = "GarretraServerView";
            prjTreeView.Name = "ProjectTreeView";
            garretraFolderView.Name = "GarretraFolderView";
            taskListView.Name = "TaskListView";
            pcsFlowView.Name = "ProcessFlowView";
            taskStatusView.Name = "TaskStatusView";
            promptsListView.Name = "PromptsListView";

            _logger.Debug("MainForm.CreateViews() - Setup HelpRequested Events.");

            // All seven views route F1 help to OnHelpRequested.
            serverView.HelpRequested += OnHelpRequested;
            prjTreeView.HelpRequested += OnHelpRequested;
            garretraFolderView.HelpRequested += OnHelpRequested;
            taskListView.HelpRequested += OnHelpRequested;
            pcsFlowView.HelpRequested += OnHelpRequested;
            taskStatusView.HelpRequested += OnHelpRequested;
            promptsListView.HelpRequested += OnHelpRequested;

            _logger.Debug("MainForm.CreateViews() - Setup ChildWindowActivated Events.");

            // Since the Enter event for each of these controls is called BEFORE the control
            // or any contained control actually gets the focus.  This allows us to track
            // the active window.
            serverView.Enter += OnChildWindowActivated;
            prjTreeView.Enter += OnChildWindowActivated;
            garretraFolderView.Enter += OnChildWindowActivated;
            taskListView.Enter += OnChildWindowActivated;
            pcsFlowView.Enter += OnChildWindowActivated;
            taskStatusView.Enter += OnChildWindowActivated;
            promptsListView.Enter += OnChildWindowActivated;
        }

        private void InitializeStatusBar()
        {
            _logger.Debug("MainForm.InitializeStatusBar() - Initialize status bar.");

            // The status bar is created in code, after InitializeComponent, and added to the
            // form's Controls docked at the bottom.
            this.m_StatusBar = new EGStatusBar(true);
            this.m_StatusBar.DefaultMessage = SR.GetString("DefaultStatusBarMessage");
            this.m_StatusBar.StatusImage =
                Images.GetIconAsBitmap(Images.IMAGEID.STATUS_IMAGE_INDEX, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);

            this.m_StatusBar.Dock = DockStyle.Bottom;
            this.m_StatusBar.DetailsPanelClicked += StatusBarDetailsPanelClicked;
            this.m_StatusBar.FunctionsPanelClicked += StatusBarFunctionsPanelClicked;

            // In learning-edition mode the repository panel is hidden, and its click handler is
            // attached only outside that mode.
            if (SharedEnvironment.LearningEditionMode)
            {
                this.m_StatusBar.ShowRepositoryPanel = false;
            }
            else
            {
                Icon repositoryIcon = Images.GetIcon(Images.IMAGEID.SERVER, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);
                this.m_StatusBar.RepositoryIcon = repositoryIcon;
                this.m_StatusBar.RepositoryPanelClicked += StatusBarRepositoryPanelClicked;
            }

            Controls.Add(this.m_StatusBar);
        }

        private void StatusBarDetailsPanelClicked(object sender, EventArgs e)
        {
            // The details panel opens the docking panel that holds the task status view.
            dockingManager.OpenDockingPanel(DockingRole.Status);
        }

        // Shows the functions the user's roles do not allow (the ones that make the user restricted).
        private void StatusBarFunctionsPanelClicked(object sender, EventArgs e)
        {
            // For example, with two unauthorized actions the message is the heading followed by
            // their two names, each on its own line.
            StringBuilder text = new StringBuilder(SR.GetString("StatusBar.Functions.Restricted"));
            int restricted = 0;
            foreach (GARRETRA.EG.SDS.Model.Action action in MetadataHelper.Broker.Root.Actions)
            {
                if (!action.Authorized)
                {
                    text.AppendLine().Append(action.Name);
                    restricted++;
                }
            }
            // When no action is restricted, the message for all functions is shown instead of an
            // empty list.
            EGMessageBox.Show(this, restricted > 0 ? text.ToString() : SR.GetString("StatusBar.Functions.All"), appName);
        }

        private void StatusBarRepositoryPanelClicked(object sender, EventArgs e)
        {
            // The dialog is disposed by the using block before reconnecting.
            using (ProfileManagerDlg dialog = new ProfileManagerDlg())
            {
                dialog.ShowDialog(this);
            }
            // ConnectToRepository acts only when a profile is named for opening or no provider is
            // connected. Closing the dialog while connected therefore changes nothing here.
            ConnectToRepository(null);
        }

        private void TaskTemplateUtilities_OpenTemplateManager(object sender, EventArgs e)
        {
            OnTemplateManager_Click(sender, e);
        }

        // The template manager asks to be reopened once the task launched from it is done.
        private void TaskTemplateUtilities_SetTemplateManager(object sender, EventArgs e)
        {
            // Only sets the flag, which is checked elsewhere after the task finishes.
            m_OpenTemplateManager = true;
        }

        private void TaskTemplateUtilities_TemplatesModified(object sender, EventArgs e)
        {
            // Rebuilds the task menus with the same arguments used after a template is created, so
            // the template changes show in the menus.
            CreateTaskMenus(false, false, true);
        }

        private void TaskTemplateUtilities_IsTemplateAuthorized(TaskAuthorizationEventArgs e)
        {
            // The window's own data tasks are offered to every user (Task List, Tasks menu); add-in tasks as their roles say.
            e.Authorized = m_stdDataTasks.Exists(t => string.Equals(t.TaskGuid.ToString("B"), e.Clsid, StringComparison.OrdinalIgnoreCase));
            OnIsTaskAuthorized(e);
        }

        // Makes a template of the task selected in the project: its settings, kept in the templates folder.
        private void TaskTemplateUtilities_CreateTemplateBasedOnTaskInProject(object sender, EventArgs e)
        {
            EGTask task = ActiveElement as EGTask;
            // Without a selected task nothing is written, and the user is asked to select one.
            if (task == null)
            {
                EGMessageBox.Show(this, SR.GetString("SelectATaskForTemplate"), appName);
                return;
            }
            // The root element carries the label, the braced upper-case class id and the current
            // view type. TemplateXML is added as text content, so any markup in it is escaped
            // rather than parsed, and null becomes empty text.
            System.Xml.Linq.XElement template = new System.Xml.Linq.XElement("TaskTemplate",
                new System.Xml.Linq.XAttribute("Name", task.Label),
                new System.Xml.Linq.XAttribute("Clsid", task.TaskGuid.ToString("B").ToUpperInvariant()),
                new System.Xml.Linq.XAttribute("TaskType", task.CurrentViewType.ToString()),
                task.TemplateXML ?? string.Empty);
            // The file is named after the task's ID, so a second template made from the same task
            // replaces the first.
            template.Save(Path.Combine(TaskTemplateUtilities.TaskTemplatesDirectory, task.ID + TaskTemplateUtilities.TemplateExtension));
            CreateTaskMenus(false, false, true);
        }

        private void InitializeTaskStatusView()
        {
            _logger.Debug("MainForm.InitializeTaskStatusView() - Initialize task status view.");

            // Create the component
            taskStatusView.Name = "TaskStatusView";

            // Add it to the Status page
            taskStatusView.Dock = DockStyle.Fill;

            // Hook up events from the controls so we can show the counts on the status bar
            taskStatusView.ItemCountChanged += OnTaskStatusUpdate;
            // Count changes and status changes both rebuild the same status-bar message.
            taskStatusView.ItemStatusUpdated += OnTaskStatusUpdate;

            // And from the job manager: failed jobs, the Stop commands, the code run when a server session starts, large result downloads
            JobManager.JobError += JobManagerJobError;
            // JobManager events are static, so these handlers receive job events from any project
            // the form shows.
            JobManager.JobAdded += JobManagerJobAdded;
            JobManager.JobRemoved += JobManagerJobRemoved;
            JobManager.WorkspaceServerInitializing += JobManagerWorkspaceServerInitializing;
            JobManager.AllowResultDownload += HandleAllowResultDownload;
        }

        void OnTaskStatusUpdate(object sender, EventArgs e)
        {
            // For example, with active items Q1, Q2 and Q3, the many-items format receives the
            // count 3 and Q1.
            List<string> activeItems = taskStatusView.ActiveItems;

            string newMessage;
            if (activeItems.Count == 0)
            {
                // With nothing running, the status message is set to an empty string.
                newMessage = String.Empty;
            }
            else if (activeItems.Count == 1)
            {
                string fmt = SR.GetString("StatusBar.OneItemRunning.Format.Text");
                newMessage = String.Format(fmt, activeItems[0]);
            }
            else
            {
                string fmt = SR.GetString("StatusBar.ManyItemsRunning.Format.Text");
                // Note, status bar item shows the last one to start. We might change
                // that to be an item showing each status.
                newMessage = String.Format(fmt, activeItems.Count, activeItems[0]);
            }

            this.m_StatusBar.StatusMessage = newMessage;
        }

        private void InitializeProjectTreeView()
        {
            _logger.Debug("MainForm.InitializeProjectTreeView() - Initialize project tree view.");
            // link up project tree view with context menu stuff
            prjTreeView.TreeViewEvent += OnProjectTreeViewEvent;
            // The tree view asks OnIsTaskAuthorized whether a task may be offered, as the process
            // flow view does.
            prjTreeView.IsTaskAuthorized += OnIsTaskAuthorized;

            // Add it to the project page
            prjTreeView.Dock = DockStyle.Fill;
            // Message boxes raised by the tree use the application name as their caption.
            prjTreeView.MessageBoxCaption = appName;
        }

        private void InitializeProcessFlowView()
        {
            _logger.Debug("MainForm.InitializeProcessFlowView() - Initialize process flow view.");

            // link up process flow view with context menu stuff
            pcsFlowView.ProcessView.ProcessFlowEvent += OnProcessFlowViewEvent;
            // Running a flow and creating a stored process from the flow view are routed to this
            // form.
            pcsFlowView.ProcessView.RunProcessFlowEvent += OnRunProcessFlowEvent;
            pcsFlowView.ProcessView.CreateStoredProcessEvent += OnCreateStoredProcessEvent;
            pcsFlowView.ProcessView.IsTaskAuthorized += OnIsTaskAuthorized;

            // Add it to the flow page
            pcsFlowView.Dock = DockStyle.Fill;
        }

        private void InitializeStdOpenTasks()
        {
            // Standard Data Tasks we use to open dataset, library and/or Excel selection dialog.
            createImportGuid = new Guid("CA4E7D68-4F64-4ec1-AE3A-7FF4C5711E97");
            openInfomapGuid = new Guid("139E4531-39D0-4458-A1EC-897990CE8C0C");
        }

        private void InitializeStdDataTasks()
        {
            // Standard Data Tasks the program runs itself: append, query builder and filter and sort.
            dataAppendTableGuid = new Guid("5C1B4E2A-3D1F-4B8E-9F6A-2E7D0C4A91B3");
            dataQueryBuilderGuid = new Guid("A0E93F47-6C2B-4D15-8B7E-51F2C9D8E604");
            dataFilterSortGuid = new Guid("7F4D2C81-9A3E-4E60-B5D1-C8E2F0A7B359");

            // Stripping "&" removes the menu mnemonic marker, so "&Data" becomes the category
            // "Data".
            string category = _MenuText("Tasks.Data").Replace("&", string.Empty);
            m_stdDataTasks = new List<TaskListView.StandardTaskEntry>();
            // Filter and query builder are always listed. Append is added last, and only when the
            // user is authorized for it.
            m_stdDataTasks.Add(new TaskListView.StandardTaskEntry(dataFilterSortGuid, _MenuText("Tasks.Data.Filter"), category, Images.GetIcon(Images.IMAGEID.DATA_FILTER, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE), false));
            m_stdDataTasks.Add(new TaskListView.StandardTaskEntry(dataQueryBuilderGuid, _MenuText("Tasks.Data.AdvancedQuery"), category, Images.GetIcon(Images.IMAGEID.DATA_QUERY_ADVANCED, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE), false));
            if (ActionProxy.IsAuthorized(eProgID.AppendTables))
            {
                m_stdDataTasks.Add(new TaskListView.StandardTaskEntry(dataAppendTableGuid, _MenuText("Tasks.Data.AppendTable"), category, Images.GetIcon(Images.IMAGEID.DATA_APPEND, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE), false));
            }
            // The same list is used by TaskTemplateUtilities_IsTemplateAuthorized to recognise the
            // standard tasks.
            taskListView.StandardTasks = m_stdDataTasks;
        }

        private void InitializeTaskListView()
        {
            // Initialize task caches and standard tasks
            InitializeStdDataTasks();

            // Set up the panel
            taskListView.Name = "TaskListView";
            taskListView.Dock = DockStyle.Fill;
            // Mirrored follows the current culture's reading direction.
            taskListView.Mirrored = LanguageSwitcher.IsCurrentCultureRTL;
            taskListView.TaskClicked += OnTaskListViewClick;
        }

        private void InitializePromptsListView()
        {
            // Name the DockPanel
            promptsListView.Name = "PromptsListView";

            // Fill the dock panel
            promptsListView.Dock = DockStyle.Fill;

            // Prompt values and data-source browsing are answered by this form's own methods.
            promptsListView.GetValuesCallback = new GetValuesCallback(GetMacroManagerValues);

            // Reads the loaded options, which is one reason LoadOptions runs first in the
            // constructor.
            promptsListView.ShowColumnLabels = this.options.ShowColAsLabels;

            promptsListView.BrowseForDataSource = new BrowseForDataSource(BrowseInputData);
        }

        private void InitializeServerView()
        {
            // Fill the dock panel

            serverView.Dock = DockStyle.Fill;
            // The server view uses the application name as its caption text.
            serverView.ApplicationName = appName;

            // Mirror the tree in RTL UI
            serverView.Mirrored = LanguageSwitcher.IsCurrentCultureRTL;


            // Listen for double-clicks, open these into workspace.
            serverView.SDSTreeView.ItemOpened += OnSDSViewItemOpen;
            // Context-menu requests from both the server tree and the folder view are handled by
            // OnSDSViewContextMenuInvoked.
            serverView.SDSTreeView.ContextMenuInvoked += OnSDSViewContextMenuInvoked;
        }

        private void InitializeGarretraFolderView()
        {
            // Listen for double-clicks, open these into workspace.
            garretraFolderView.ItemOpened += OnSDSViewItemOpen;

            // The folder view uses the application name as its caption text.
            garretraFolderView.ApplicationName = appName;

            // Fill the dock panel

            garretraFolderView.Dock = DockStyle.Fill;
            garretraFolderView.ContextMenuInvoked += OnSDSViewContextMenuInvoked;

            // Mirror the tree in RTL UI
            garretraFolderView.Mirrored = LanguageSwitcher.IsCurrentCultureRTL;
            // Errors raised inside the folder view are reported through OnSDSViewErrorOccurred.
            garretraFolderView.ErrorOccurred += OnSDSViewErrorOccurred;
        }

        private void ConnectToRepository(GARRETRA.EG.SDS.Metadata.Provider provider)
        {
            // A profile named at startup forces a reconnect, so the current provider is
            // disconnected first.
            if (string.IsNullOrEmpty(App.ProfileToOpen) == false)
            {
                MetadataHelper.Broker.MetadataConfiguration.ActiveProvider.Disconnect();
            }

            // Otherwise the method does nothing when a provider is already connected.
            if (string.IsNullOrEmpty(App.ProfileToOpen) == false || MetadataHelper.IsActiveProviderConnected == false)
            {
                // show loading status before connecting and disconnecting
                dockingManager.SetLoadingStatus(2, 
                                                SR.GetString("LoadingStatus"));
                dockingManager.SetLoadingStatus(1, 
                                                SR.GetString("LoadingStatus"));

                // Reset on each attempt. It becomes true only when the Null Provider is the chosen
                // provider, which suppresses the no-provider report below.
                m_bIntentionallyUsingNullProvider = false;

                if (provider == null)
                {
                    // If they didn't hand us a provider to use with the connect dlg, we pick one.
                    if (App.UseAProfile == false)
                    {
                        // Without profiles the Null Provider is used, so no connection is
                        // attempted.
                        provider = MetadataHelper.Broker.MetadataConfiguration.Providers["Null Provider"];
                    }
                    else if (MetadataHelper.Broker.MetadataConfiguration.Providers.ContainsKey(App.ProfileToOpen))
                    {
                        // The named profile is used when it exists. An unknown name falls back to
                        // the current active provider.
                        provider = MetadataHelper.Broker.MetadataConfiguration.Providers[App.ProfileToOpen];
                    }
                    else
                    {
                        provider = MetadataHelper.Broker.MetadataConfiguration.ActiveProvider;
                    }

                    // Make the chosen provider the default.
                    MetadataHelper.SetDefaultProvider(provider);
                }
                else if (SharedEnvironment.OnDemandMode &&
                        provider != MetadataHelper.Broker.MetadataConfiguration.ActiveProvider)
                {
                    // With on-demand, we Disconnect when the connection used is changed.
                    MetadataHelper.Broker.MetadataConfiguration.ActiveProvider.Disconnect();
                }

                // The Null Provider needs no connection step.
                if (provider is NullProvider)
                {
                    m_bIntentionallyUsingNullProvider = true;
                }
                else if (SharedEnvironment.OnDemandMode)
                {
                    // In on-demand mode the provider is connected directly under a wait cursor,
                    // without the connect dialog.
                    Cursor oldCursor = Cursor;
                    try
                    {
                        Cursor = Cursors.WaitCursor;
                        MetadataHelper.SetActiveProvider(provider);
                    }
                    catch (MetadataException metadataException)
                    {
                        Cursor = oldCursor;
                        // A user cancel is only logged as a warning. Any other metadata error is
                        // reported to the user and logged as an error.
                        if (metadataException.ErrorCode == eErrorCodes.ERR_USER_CANCELED_CONNECT)
                        {
                            _logger.Warn("ConnectToRepository() - unable to connect.", metadataException);
                        }
                        else
                        {
                            ReportOnDemandConnectionFailed();
                            _logger.Error("ConnectToRepository() - unable to connect.", metadataException);
                        }
                    }
                    finally
                    {
                        Cursor = oldCursor;
                        // After a failed or cancelled attempt the provider is disconnected and its
                        // password cleared, so neither is kept.
                        if (!provider.IsConnected)
                        {
                            provider.Disconnect();
                            provider.Password = string.Empty;
                        }
                    }

                }
                else
                {
                    // Outside on-demand mode the connect dialog performs the connection and is
                    // disposed afterwards.
                    ProviderConnectDlg dlgConnect = new ProviderConnectDlg(provider);
                    dlgConnect.ShowDialog(this);
                    dlgConnect.Dispose();
                }

                // Processes pending window messages, such as repaints after the dialog closes,
                // before the connection state is checked.
                Application.DoEvents();

                // if user cancelled - reset provider to NullProvider
                if (!MetadataHelper.IsActiveProviderConnected)
                {
                    // No connection resulted, so the Null Provider becomes active, the status
                    // shows "not connected", and HandleProviderChange(false) runs.
                    MetadataHelper.SetActiveProvider(MetadataHelper.Broker.MetadataConfiguration.Providers["Null Provider"]);
                    dockingManager.SetLoadingStatus(1,
                                                    SR.GetString("NotConnectedStatus"));
                    // The user is told only when the Null Provider was not chosen on purpose.
                    if (!m_bIntentionallyUsingNullProvider)
                    {
                        ReportNoProviderState();
                    }
                    HandleProviderChange(false);
                }
                else //(IsConnected)
                {
                    if (SharedEnvironment.OnDemandMode)
                    {
                        // Once connected in on-demand mode, OnDemandCredentialsNeeded is detached
                        // from the static broker event.
                        GARRETRA.EG.SDS.Model.Broker.CredentialsRequired -= OnDemandCredentialsNeeded;
                    }
                }
            }
        }

        /// <summary>
        /// Matches the handler's signature, including its ref and out parameters, so the handler
        /// can be re-invoked through Invoke.
        /// </summary>
        private delegate void BrokerCredentialsEventDelegate(object sender, Resource resource, Connectable.eLoginStyle style,
                ref string user, ref string password, out bool fCanceled);

        private void OnDemandCredentialsNeeded(object sender, Resource resource, Connectable.eLoginStyle style,
                ref string user, ref string password, out bool fCanceled)
        {
            // An out parameter must be assigned before any return, so the value defaults to not
            // cancelled.
            fCanceled = false;

            // If not on the UI thread, then invoke the correct handler on that thread.
            if (this.InvokeRequired)
            {
                // Invoke runs the handler on the UI thread and writes the ref and out results back
                // into the array. Slots 3, 4 and 5 are then copied to user, password and
                // fCanceled.
                object[] parms = new object[] {sender, resource, style, user, password, fCanceled};
                this.Invoke(new BrokerCredentialsEventDelegate(OnDemandCredentialsNeeded), parms);
                user = parms[3] as string;
                password = parms[4] as string;
                fCanceled = (bool)parms[5];
                return;
            }

            // Now on the UI thread, put up the modal dialog box to collect the userid and password.

            if (resource.ResourceType != ResourceType.DataSet)
            {
                // Resources other than datasets ask for a user name and password, with the dialog
                // prefilled with the incoming user.
                UserPassCredentials up = new UserPassCredentials();
                up.UserName = user;
                PromptEventArgs e = new PromptEventArgs(resource, up, false);
                CredentialsDialog p = new CredentialsDialog(e);
                if (p.ShowDialog() == DialogResult.OK)
                {
                    user = up.UserName;
                    password = up.Password;
                }
                else
                {
                    fCanceled = true;
                }
                // The dialog is disposed on both the OK and the cancel path.
                p.Dispose();
            }
            else
            {
                // Dataset resources ask only for the Alter password, and user is left unchanged.
                DataSetCredentials dsc = new DataSetCredentials();
                DataSetPromptEventArgs e =
                    new DataSetPromptEventArgs(resource, dsc, false, DataSetPassword.Alter);

                CredentialsDialog p = new CredentialsDialog(e);
                if (p.ShowDialog() == DialogResult.OK)
                {
                    password = dsc.Alter;
                }
                else
                {
                    fCanceled = true;
                }
                // The dialog is disposed on both the OK and the cancel path.
                p.Dispose();
            }
        }

        /// <summary>
        /// Gets the user name and password of a server that asks for a login from the credential manager, which shows
        /// the credentials dialog and keeps them as the options say; Cancel cancels the connection.
        /// </summary>
        private void OnServerCredentialsNeeded(object sender, Resource resource, Connectable.eLoginStyle style,
                ref string user, ref string password, out bool fCanceled)
        {
            // A null result means the user cancelled, and user and password are then left as they
            // came in.
            UserPassCredentials credentials = CredentialManager.GetCredentials(resource, false);
            fCanceled = credentials == null;
            if (!fCanceled)
            {
                user = credentials.UserName;
                password = credentials.Password;
            }
        }

        /// <summary>
        /// Open a new project
        /// </summary>
        /// <returns></returns>
        internal bool OpenNewProject()
        {
            bool opened = false;

            // When CloseProject fails, opened stays false, but the content reset, flow display and
            // permission warning below still run.
            if (CloseProject())
            {
                // The warning is offered only outside on-demand mode, when no valid default server
                // exists and the flag is not yet set. The flag is cleared again in the finally
                // block.
                if (!SharedEnvironment.OnDemandMode &&
                    !MetadataHelper.HaveValidDefaultServer &&
                    !_WeHaveAlreadyShownWarningAboutDefaultServer)
                {
                    _WeHaveAlreadyShownWarningAboutDefaultServer = true;

                    if (DialogResult.Yes ==
                        EGMessageBox.Show(
                            SR.GetString("WeDontHaveADefaultServer"),
                            SR.GetString("WeDontHaveADefaultServerTitle"),
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Warning))
                    {
                        using (ProfileManagerDlg dialog = new ProfileManagerDlg())
                        {
                            dialog.ShowDialog(this);
                        }
                    }

                }

                try
                {
                    // The new collection is handed to the dataset-copy proxy and the three views
                    // before project events are subscribed and the default flow is fetched.
                    project = new ProjectCollection();

                    _datasetCopyProxy.Project = project;

                    project.SetInitialProjectLogFlag(options.EnableProjectLogForNewProjects);

                    prjTreeView.AddProject(project);
                    pcsFlowView.AddProject(project);
                    promptsListView.AddProject(project);

                    SubscribeToProjectCollectionEvents(project);
                    GetDefaultProcessFlow();
                    // A new project with only its default flow has nothing to save yet.
                    project.IsDirty = false;

                    // Default to start with nothing selected
                    SelectElement(null);

                    // Setup recovery options
                    EnableProjectRecovery();

                    opened = true;
                }
                catch (MetadataException e)
                {
                    // A metadata failure shows the error code to the user and leaves opened false.
                    _logger.Error("OpenNewProject() - MetadataException caught trying to open a new project", e);
                    string msg = string.Format(SR.GetString("SdsRespoitoryError"), e.ErrorCode.ToString());
                    EGMessageBox.Show(this, msg, appName);
                }
                finally
                {
                    _WeHaveAlreadyShownWarningAboutDefaultServer = false;
                }
            }

            // These run whether or not a new project was opened.
            ResetContentDropDown(false);
            ShowProcessFlow();

            // Each of the first two checks uses the newer action when it exists and the older one
            // otherwise. For example, with PROCESS_EDITOR present but unauthorized,
            // WORKSPACE_LIBRARIAN absent, DATA_PROJECT unauthorized and STORE unauthorized, the
            // warning appears.
            if (!(
                  (
                      (ActionProxy.ActionExists(eProgID.PROCESS_EDITOR)) ? (ActionProxy.IsAuthorized(eProgID.PROCESS_EDITOR)) : (ActionProxy.IsAuthorized(eProgID.PROCESS_FLOW))
                  )
                  ||
                  (
                      (ActionProxy.ActionExists(eProgID.WORKSPACE_LIBRARIAN)) ? (ActionProxy.IsAuthorized(eProgID.WORKSPACE_LIBRARIAN)) : (ActionProxy.IsAuthorized(eProgID.DATA_PROJECT))
                  )
                  ||
                  (ActionProxy.IsAuthorized(eProgID.STORE))
                 )
                )
            {
                string message = SR.GetString("SaveNewProjectChangesWillBeLost");
                // The key lets the user turn this warning off for later new projects.
                EGMessageBox.DoNotShowAgain("SaveProjectChangesWillBeLost", this, message, appName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            }

            // True only when a new ProjectCollection was created and set up without a metadata
            // error.
            return opened;
        }
    }
}
