using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using GARRETRA.Shared;
using GARRETRA.EG.Utilities;
using GARRETRA.EG.Options;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.EG.ProjectElementViews;
using GARRETRA.EG.JalraLin.Forms;
using GARRETRA.EG.JobManagement;


namespace GARRETRA.EG.JalraLin
{
    public class ToolStripGroupEventArgs : EventArgs
    {
        public ToolStripItem ToolStripHeaderItem;

        public ToolStripGroupEventArgs()
        {
        }
    }

    public class ContentViewPanel : UserControl
    {
        public delegate void ToolStripGroupEventHandler(object sender, ToolStripGroupEventArgs e);

        private ContentGroupRole m_Role;
        private Element m_Element;
        private Element m_BaseElement;
        protected Control m_Control;
        private ToolStrip m_MainToolStrip;
        private ToolStrip m_GroupToolStrip;
        private string m_Label;
        private Icon m_Icon;
        private bool m_Validated;
        private Label m_Loading;

        #region Events

        public event FormClosedEventHandler Closed;
        public event EventHandler LoadElementView;
        public event EventHandler LoadToolStrip;
        public event EventHandler ElementIconChanged;
        public event EventHandler ElementLabelChanged;
        public event EventHandler ElementActivated;
        public event ToolStripGroupEventHandler UpdateGroupToolStrip;
        public event EventHandler RefreshContextualMenus;

        #endregion

        #region Constructors

        public ContentViewPanel(Control view, ToolStrip toolbar, string label, Icon icon)
        {
            m_Label = label;
            m_Icon = icon;
            m_MainToolStrip = toolbar;

            // Initialize
            if (view is ElementView)
            {
                m_Element = ((ElementView)view).Element;
                m_Element.IconChanged += OnElementIconChanged;
            }
#if DEBUG
            DateTime initializeComponentsStartTime = DateTime.Now;
#endif
            InitializeComponent();
#if DEBUG
            Logger.LogParent("InitializeComponents", DateTime.Now.Subtract(initializeComponentsStartTime).TotalMilliseconds);
#endif
            Dock = DockStyle.Fill;
            AssignElementView(view);
            InitializeControls();
        }

        public ContentViewPanel(Element element, string label, Icon icon)
        {
            m_Label = label;
            m_Icon = icon;
            m_Element = element;
            m_Element.IconChanged += OnElementIconChanged;

            if (m_Element is SubmitableElement)
            {
                ((SubmitableElement)m_Element).ServerChanged += HandleServerChanged;
            }

            if (m_Element is ODSResult)
            {
                ((ODSResult)m_Element).FileCached += HandleOdsResultFileCached;
            }

            // Initialize
            InitializeComponent();
            Dock = DockStyle.Fill;
        }

        #endregion

        #region Dispose override

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_Element != null)
                {
                    m_Element.IconChanged -= OnElementIconChanged;
                    if (m_Element is SubmitableElement)
                    {
                        ((SubmitableElement)m_Element).ServerChanged -= HandleServerChanged;
                    }
                    if (m_Element is ODSResult)
                    {
                        ((ODSResult)m_Element).FileCached -= HandleOdsResultFileCached;
                    }
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }

            m_Control = null;
            m_MainToolStrip = null;
            m_Element = null;
            base.Dispose(disposing);
        }

        private void HandleServerChanged(object sender, EventArgs e)
        {
            if (RefreshContextualMenus != null)
            {
                RefreshContextualMenus(this, e);
            }
        }

        #endregion

        #region Initialization Methods

        private void InitializeControls()
        {
            SuspendLayout();
#if DEBUG
            DateTime initializeContentsStartTime = DateTime.Now;
#endif
            try
            {
                Controls.Clear();
                if (m_Loading != null)
                {
                    // The loading message went with the others: release it and its font.
                    m_Loading.Font.Dispose();
                    m_Loading.Dispose();
                    m_Loading = null;
                }
                if (m_Control != null)
                    Controls.Add(m_Control);
                if (m_MainToolStrip != null)
                    Controls.Add(m_MainToolStrip);
                if (m_GroupToolStrip == null)
                {
                    m_GroupToolStrip = new ToolStrip();
                    m_GroupToolStrip.BackColor = Color.Transparent;
                    m_GroupToolStrip.Dock = DockStyle.Top;
                    m_GroupToolStrip.Renderer = new BorderlessToolstripRenderer(new EGMenuColorTable());
                    m_GroupToolStrip.GripStyle = ToolStripGripStyle.Hidden;
                    m_GroupToolStrip.Visible = false;
                    RecreateGroupToolStrip();
                }
                Controls.Add(m_GroupToolStrip);
                Controls.SetChildIndex(m_GroupToolStrip, Controls.Count - 1);
            }
            finally
            {
                ResumeLayout();
            }

#if DEBUG
            Logger.LogParent("InitializeContents", DateTime.Now.Subtract(initializeContentsStartTime).TotalMilliseconds);
#endif
        }

        #endregion

        private void DisplayLoadingMessage()
        {
            Label loading = m_Loading = new Label();
            loading.Text = SR.GetString("LoadingStatus");
            loading.Dock = DockStyle.Fill;
            loading.TextAlign = ContentAlignment.MiddleCenter;
            loading.Font = new Font(loading.Font.FontFamily, 16.0f, FontStyle.Regular);
            
            Controls.Add(loading);
            Refresh();
			Application.DoEvents();
        }


        internal void AssignElementView(Control view)
        {
            m_Control = view;
            m_Control.Dock = DockStyle.Fill;

            ElementView ev;
            if ((ev = (m_Control as ElementView)) != null)
            {
                ev.FormClosed += OnElementViewClosed;
                if (ev is EnhancedEditorView)
                    ((EnhancedEditorView)ev).EditChange += OnEditorViewEditChange;

                if (m_Element == null)
                    m_Element = ev.Element;
            }

            m_Control.Visible = true;

            // Close the tab if the control being loaded is viewed to be invalid and has aborted
            if (ev != null && ev.DialogResult == DialogResult.Abort)
            {
                Close();
                return;
            }

            m_Control.TabIndex = 1;
        }

        internal bool UnassignAndCloseElementView()
        {
            if (m_Control == null)
            {
                return true;
            }

            if (m_Control is MDDBView)
            {
                m_Control.Visible = false;
            }

            ElementView view = m_Control as ElementView;
            if (view != null)
            {
                // Close and ask the view to cleanup the MDST reference too
                view.Close();

                // If the control is null after Close then it must not want to close so we just return
                // NOTE: Close should set the control to null
                if (m_Control == null)
                {
                    m_Validated = false;
                    return true;
                }

                if (view.IsClosed)
                {
                    m_Validated = false;
                    Controls.Remove(m_Control);
                    view.FormClosed -= OnElementViewClosed;
                    if (view is EnhancedEditorView)
                        ((EnhancedEditorView)view).EditChange -= OnEditorViewEditChange;
                    m_Control = null;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        internal void AssignToolStrip(ToolStrip toolbar)
        {
            m_MainToolStrip = toolbar;
            m_MainToolStrip.Dock = DockStyle.Top;
            m_MainToolStrip.TabIndex = 0;
            OnParentChanged(this, EventArgs.Empty);
        }

        internal void ValidateElementView()
        {
            if (m_Control == null && m_Element != null && !m_Validated)
            {
                try
                {
                    if (IsDownloadStubNeeded)
                    {
                        LoadDownloadStub();
                        m_Validated = true;
                    }
                    else if (DataViewAndDataDoesNotExist)
                    {
                        string msg = string.Format(SR.GetString("OutputDataDoesNotExistWarning.Format.Text"), Element.Label);
                        string title = string.Empty;

                        ShortCutToData scd = m_Element as ShortCutToData;
                        if (scd != null && !string.IsNullOrEmpty(scd.Library) && !string.IsNullOrEmpty(scd.Member))
                        {
                            title = string.Format(SR.GetString("DataDoesNotExistTitle"), scd.Label);
                            string dataName = string.Format("{0}.{1}", scd.Library, scd.Member);
                            msg = string.Format(SR.GetString("OutputDataDoesNotExistWarning.Format.Text"), dataName);
                        }

                        LoadDownloadStubForData(title, msg);
                        m_Validated = true;
                    }
                    else
                    {
                        DisplayLoadingMessage();
                        if (LoadElementView != null)
                            LoadElementView(this, EventArgs.Empty);

                        m_Validated = true;

                        if (m_Control == null)
                        {
                            Close();
                            return;
                        }

                        if (LoadToolStrip != null && m_Control != null)
                            LoadToolStrip(this, EventArgs.Empty);

                        InitializeControls();
                    }
                }
                catch (Exception)
                {
                    Close();
                    throw;
                }
            }
            if (m_Control != null)
            {
                m_Control.Focus();
            }

            if (ElementActivated != null)
                ElementActivated(this, new EventArgs());
        }

        private void LoadDownloadStub()
        {
            DownloadStubControl ctrl = new DownloadStubControl();
            ctrl.DownloadRequested += HandleDownloadStubClick;
            ctrl.Dock = DockStyle.Fill;
            m_Control = ctrl;

            if (m_Control != null && LoadToolStrip != null)
            {
                LoadToolStrip(this, EventArgs.Empty);
            }

            InitializeControls();
        }

        private void LoadDownloadStubForData(string title, string msg)
        {
            DownloadStubControl ctrl = new DownloadStubControl();
            ctrl.DownloadButtonVisible = false;
            ctrl.Title = title;
            ctrl.Message = msg;
            ctrl.Dock = DockStyle.Fill;
            m_Control = ctrl;

            if (m_Control != null && LoadToolStrip != null)
            {
                LoadToolStrip(this, EventArgs.Empty);
            }

            InitializeControls();
            this.m_MainToolStrip.Enabled = false;
        }

        void HandleOdsResultFileCached(object sender, EventArgs e)
        {
            // ODS results can now be displayed.
            // this event is raised on a background thread
            // so use invoke when you update controls
            // or get exceptions from cross thread ops
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ThreadStart(RecreateView), null);
            }
            else
            {
                RecreateView();
            }
        }

        void RecreateView()
        {
            if (m_Control is DownloadStubControl)
                m_Control.Dispose();
            m_Control = null;
            // need to get validated to false in case we lost the file again
            m_Validated = false;
            ValidateElementView();
        }

        void HandleDownloadStubClick(object sender, EventArgs e)
        {
            ODSResult odsResult = m_Element as ODSResult;
            if (odsResult != null)
                odsResult.EnsureCached();
        }

        internal bool IsDownloadStubNeeded
        {
            get
            {
                bool result = false;

                ODSResult odsResult = m_Element as ODSResult;
                if (odsResult != null && !odsResult.Embedded && !odsResult.IsCached)
                {
                    result = true;
                }
                return result;
            }
        }

        bool DataViewAndDataDoesNotExist
        {
            get
            {
                bool dataDoesNotExist = true;
                try
                {
                    GARRETRA.EG.ProjectElements.Data elementData = null;
                    if (this.Element is GARRETRA.EG.ProjectElements.Data)
                    {
                        elementData = (GARRETRA.EG.ProjectElements.Data)this.Element;
                    }
                    else if (this.Element is GARRETRA.EG.ProjectElements.ShortCutToData)
                    {
                        var shortcut = this.Element as ShortCutToData;
                        elementData = shortcut.ReferenceElement as GARRETRA.EG.ProjectElements.Data;
                    }

                    if (elementData != null && !elementData.IsNewData)
                    {
                        dataDoesNotExist = !elementData.Exists();
                    }
                    else
                    {
                        dataDoesNotExist = false;
                    }
                }
#pragma warning disable 168
                catch (Exception ex)
                { }
#pragma warning restore 168

                return dataDoesNotExist;
            }
        }

        internal void RecreateMainToolStrip(bool dataOnly)
        {
            if (m_Element != null && m_MainToolStrip != null)
            {
                if (!dataOnly || m_Element.Type == ElementType.Data || m_Element.Type == ElementType.InputData)
                {
                    Controls.Remove(m_MainToolStrip);
                    m_MainToolStrip.Dispose();
                    m_MainToolStrip = null;

                    if (LoadToolStrip != null)
                        LoadToolStrip(this, new EventArgs());

                    InitializeControls();
                }
            }
        }

        public ToolStripItem GetToolStripMenuItem(string name)
        {
            foreach (ToolStripItem item in m_MainToolStrip.Items)
            {
                if (item.Name == name)
                    return item;
            }
            return null;
        }

        internal void RecreateGroupToolStrip()
        {
            if (m_GroupToolStrip != null)
            {
                m_GroupToolStrip.Items.Clear();
                m_GroupToolStrip.Visible = false;

                if (Parent != null && Parent is TabPage)
                {
                    ToolStripGroupEventArgs args = new ToolStripGroupEventArgs();
                    if (UpdateGroupToolStrip != null)
                        UpdateGroupToolStrip(this, args);
                    if (args.ToolStripHeaderItem != null)
                    {
                        m_GroupToolStrip.Visible = true;
                        m_GroupToolStrip.Items.Insert(0, args.ToolStripHeaderItem);
                    }
                }
            }
        }

        #region Properties

        public Control View { get { return m_Control; } }

        public ElementView ElementView
        {
            get
            {
                return m_Control as GARRETRA.EG.ProjectElementViews.ElementView;
            }
        }

        public Element Element { get { return m_Element; } }

        internal Element BaseElement
        {
            get { return m_BaseElement; }
            set { m_BaseElement = value; }
        }

        public ContentGroupRole GroupRole
        {
            get { return m_Role; }
            set { m_Role = value; }
        }

        public string ElementLabel
        {
            get
            {
                if (m_Element != null)
                    return m_Element.Label;
                else
                    return string.Empty;
            }
        }

        public string Label
        {
            get { return m_Label; }
            set
            {
                // A new label retitles the panel's tab.
                if (value != m_Label)
                {
                    m_Label = value;
                    if (ElementLabelChanged != null)
                        ElementLabelChanged(this, EventArgs.Empty);
                }
            }
        }

        public Icon Icon
        {
            get { return m_Icon; }
        }

        #endregion


        public bool Close()
        {
            if (m_Control is ElementView)
            {
                int indexOfControl = -1;
                if (Controls.Contains(m_Control))
                {
                    indexOfControl = Controls.GetChildIndex(m_Control);
                    Controls.Remove(m_Control);
                }
                if (!m_Control.IsDisposed)
                {
                    ((ElementView)m_Control).Close();
                }

                if (m_Control != null && !m_Control.IsDisposed)
                {
                    if (indexOfControl != -1)
                    {
                        Controls.Add(m_Control);
                        Controls.SetChildIndex(m_Control, indexOfControl);
                    }
                    return false;
                }
            }
            else
            {
                if (m_Control != null)
                {
                    Controls.Remove(m_Control);
                    m_Control = null;
                }

                if (m_MainToolStrip != null)
                {
                    m_MainToolStrip.Dispose();
                }

                if (Closed != null)
                    Closed(this, new FormClosedEventArgs(CloseReason.None));
            }
            base.Dispose();
            return true;
        }

        private void OnElementViewClosed(object sender, FormClosedEventArgs e)
        {
            if (m_MainToolStrip != null)
            {
                m_MainToolStrip.Dispose();
            }

            m_Validated = false;
            Controls.Remove(m_Control);
            if (m_Control != null)
            {
                m_Control.Dispose();
                m_Control = null;
            }
            if (Closed != null)
                Closed(this, e);
            base.Dispose();
        }

        private void OnElementIconChanged(object sender, EventArgs e)
        {
            if (Element != null)
            {
                m_Icon = Element.IconSmall;
                if (ElementIconChanged != null)
                    ElementIconChanged(this, e);
            }
        }

        private void OnEditorViewEditChange(object sender, EventArgs e)
        {
            EnhancedEditorView view = (EnhancedEditorView)sender;
            if (!(view.Element is CodeTask))
                return;

            string label;
            if (view.IsDirty)
                label = MenuStrings.TabView_ProgramModified;
            else if (view.ReadOnly)
                label = MenuStrings.TabView_ReadOnlyProgram;
            else
                label = MenuStrings.TabView_Program;

            Label = label;
        }

        private void OnParentChanged(object o, EventArgs e)
        {
            if (m_MainToolStrip != null)
            {
                bool visible = true;

                if (m_Role == ContentGroupRole.INPUTDATA)
                    visible = false;

                ToolStripItem item = m_MainToolStrip.Items["REFRESH"];
                if (item != null)
                    item.Visible = visible;

                item = m_MainToolStrip.Items["MODIFY"];
                if (item != null)
                    item.Visible = visible;

                item = m_MainToolStrip.Items["FIRSTSEPARATOR"];
                if (item != null)
                    item.Visible = visible;
            }

            RecreateGroupToolStrip();
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // ContentViewPanel
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "ContentViewPanel";
            ParentChanged += new EventHandler(OnParentChanged);
            ResumeLayout(false);
        }
        #endregion
    }

    public class EmptyContentViewPanel : ContentViewPanel
    {
        public EmptyContentViewPanel()
            : base(new Panel(), null, SR.GetString("EmptyContentViewPanelTitle"), null)
        {
            Panel tempPanel = m_Control as Panel;

            Label tempLabel = new Label();
            tempLabel.Text = SR.GetString("EmptyContentViewPanelBody");
            tempLabel.Dock = DockStyle.Fill;
            tempLabel.TextAlign = ContentAlignment.MiddleCenter;
            tempLabel.Font = new Font(tempLabel.Font.FontFamily, 16f, FontStyle.Regular);

            tempPanel.Controls.Add(tempLabel);
        }
    }
}
