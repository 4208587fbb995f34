using System;
using System.Windows.Forms;

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// The main window's settings kept between sessions (written with the SoapFormatter to Settings.xml
	/// in the application data folder): the window's place and state, the tiling of the content area,
	/// the layout of the docked views (see DockingManager.GetPersistenceSettings) and the last folder of
	/// "Export All Code".
	/// </summary>
	[Serializable]
	public class Settings
	{
		private int m_MainFormLeft;
		private int m_MainFormTop;
		private int m_MainFormWidth = 1024;
		private int m_MainFormHeight = 768;
		private FormWindowState m_MainFormWindowState = FormWindowState.Normal;
		private WindowTileOrientation m_WindowTileOrientation = WindowTileOrientation.Single;
		private string m_InitialExportAllCodeFolderDna = string.Empty;
		private int m_LeftDockWidth;
		private int m_RightDockWidth;
		private int m_LeftDockSplitterDistance;
		private int m_StatusDockHeight;
		private bool[] m_DockedViewsShown;
		private bool m_WorkspaceMaximized;

		/// <summary>Left edge of the main window in its normal state.</summary>
		public int MainFormLeft { get { return m_MainFormLeft; } set { m_MainFormLeft = value; } }

		/// <summary>Top edge of the main window in its normal state.</summary>
		public int MainFormTop { get { return m_MainFormTop; } set { m_MainFormTop = value; } }

		/// <summary>Width of the main window in its normal state.</summary>
		public int MainFormWidth { get { return m_MainFormWidth; } set { m_MainFormWidth = value; } }

		/// <summary>Height of the main window in its normal state.</summary>
		public int MainFormHeight { get { return m_MainFormHeight; } set { m_MainFormHeight = value; } }

		/// <summary>Normal or maximized.</summary>
		public FormWindowState MainFormWindowState { get { return m_MainFormWindowState; } set { m_MainFormWindowState = value; } }

		/// <summary>How the content area was tiled.</summary>
		public WindowTileOrientation WindowTileOrientation { get { return m_WindowTileOrientation; } set { m_WindowTileOrientation = value; } }

		/// <summary>The folder (as a DNA string) "Export All Code" last wrote to.</summary>
		public string InitialExportAllCodeFolderDna { get { return m_InitialExportAllCodeFolderDna; } set { m_InitialExportAllCodeFolderDna = value ?? string.Empty; } }

		/// <summary>Width of the left dock (0: the default).</summary>
		public int LeftDockWidth { get { return m_LeftDockWidth; } set { m_LeftDockWidth = value; } }

		/// <summary>Width of the right dock (0: the default).</summary>
		public int RightDockWidth { get { return m_RightDockWidth; } set { m_RightDockWidth = value; } }

		/// <summary>Height of the project view above the tools in the left dock (0: the default).</summary>
		public int LeftDockSplitterDistance { get { return m_LeftDockSplitterDistance; } set { m_LeftDockSplitterDistance = value; } }

		/// <summary>Height of the task status view under the content area (0: the default).</summary>
		public int StatusDockHeight { get { return m_StatusDockHeight; } set { m_StatusDockHeight = value; } }

		/// <summary>Which docked views were open, by DockingRole (null: all).</summary>
		public bool[] DockedViewsShown { get { return m_DockedViewsShown; } set { m_DockedViewsShown = value; } }

		/// <summary>True when the docked views were hidden to give the content area the whole window.</summary>
		public bool WorkspaceMaximized { get { return m_WorkspaceMaximized; } set { m_WorkspaceMaximized = value; } }
	}
}
