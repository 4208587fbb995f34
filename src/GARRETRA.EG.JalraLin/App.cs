using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using log4net;
using GARRETRA.EG.Options;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.Utilities;
using GARRETRA.Shared;

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// The start of the program and what the whole program reads of it: the main window, the splash
	/// window, the command line (profile), the user interface culture, the edition and its licence check,
	/// and the error message box.
	/// </summary>
	public static class App
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(App));

		/// <summary>The editions of the program.</summary>
		public enum eSkuType
		{
			/// <summary>The standard edition: runs with any server.</summary>
			Standard,

			/// <summary>An edition licensed for one site: it runs only with servers of that site.</summary>
			Restricted
		}

		/// <summary>
		/// The site the restricted edition is licensed for, as named at its installation. This installation
		/// names none, so a restricted edition accepts no server.
		/// </summary>
		private static readonly string s_LicensedSiteNumber = null;

		private static CultureInfo s_Culture;
		private static string s_ProfileToOpen = string.Empty;
		private static bool s_UseAProfile = true;

		/// <summary>The main window (set by its constructor).</summary>
		public static MainForm mainform;

		/// <summary>The window shown while the main window is built; the main window closes it and clears this.</summary>
		public static Form splash;

		/// <summary>Whether the GARRETRA folders view lists information maps.</summary>
		public static bool EnableInfoMaps = true;

		/// <summary>Whether the GARRETRA folders view lists the reports kept in metadata folders.</summary>
		public static bool ReportsFromOMFolders = true;

		#region Start

		/// <summary>The program's entry point: builds the main window and runs it until it closes.</summary>
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.ThreadException += OnThreadException;
			bool crashHandlerAttached = AttachCrashHandler();
			try
			{
				MainForm form = Start(args);
				if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				{
					// Tab and arrow keys in modeless dialogs (user32's IsDialogMessage exists on Windows only).
					Application.AddMessageFilter(new ModelessDialogMessageFilter(form));
				}
				Application.Run(form);
			}
			finally
			{
				if (crashHandlerAttached)
					CrashHandler.Detach();
			}
		}

		/// <summary>
		/// Reads the command line and the options, shows the splash window and builds the main window
		/// (which closes the splash window); the message loop is left to the caller.
		/// </summary>
		internal static MainForm Start(string[] args)
		{
			ParseCommandLine(args);
			s_Culture = Thread.CurrentThread.CurrentUICulture;
			splash = CreateSplash();
			splash.Show();
			splash.Update();
			mainform = new MainForm(EGOptions.Load());
			return mainform;
		}

		/// <summary>
		/// Takes the profile options of the command line: "/profile:NAME" (or "-profile:NAME") connects to the
		/// named profile, "/noprofile" starts without a metadata profile. Other arguments are ignored.
		/// </summary>
		internal static void ParseCommandLine(string[] args)
		{
			s_ProfileToOpen = string.Empty;
			s_UseAProfile = true;
			foreach (string arg in args ?? new string[0])
			{
				string option = arg.TrimStart('/', '-');
				if (option.Length == arg.Length)
					continue;
				if (option.StartsWith("profile:", StringComparison.OrdinalIgnoreCase))
					s_ProfileToOpen = option.Substring("profile:".Length).Trim('"');
				else if (string.Equals(option, "noprofile", StringComparison.OrdinalIgnoreCase))
					s_UseAProfile = false;
			}
		}

		private static Form CreateSplash()
		{
			Form form = new Form();
			form.FormBorderStyle = FormBorderStyle.None;
			form.StartPosition = FormStartPosition.CenterScreen;
			form.ShowInTaskbar = false;
			form.ClientSize = new Size(360, 120);
			Label label = new Label();
			label.Text = SR.GetString("AppName") + Environment.NewLine + SR.GetString("LoadingStatus");
			label.Dock = DockStyle.Fill;
			label.TextAlign = ContentAlignment.MiddleCenter;
			label.Font = new Font(label.Font.FontFamily, 14f);
			form.Controls.Add(label);
			return form;
		}

		/// <summary>
		/// Attaches the native crash handler (SEGDiagnostics.dll writes a dump on a crash). Where the
		/// library is missing (as under Mono) the program runs without it.
		/// </summary>
		private static bool AttachCrashHandler()
		{
			try
			{
				return CrashHandler.Attach();
			}
			catch (DllNotFoundException ex)
			{
				_logger.Info("No crash handler: " + ex.Message);
			}
			catch (EntryPointNotFoundException ex)
			{
				_logger.Info("No crash handler: " + ex.Message);
			}
			return false;
		}

		private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
		{
			_logger.Error("Unhandled error", e.Exception);
			ShowErrorMessage(e.Exception.Message);
		}

		#endregion

		#region Command line, culture, edition

		/// <summary>The metadata profile named on the command line (empty: none, or once the start has connected it).</summary>
		public static string ProfileToOpen
		{
			get { return s_ProfileToOpen; }
			internal set { s_ProfileToOpen = value; }
		}

		/// <summary>False when the command line asked to start without a metadata profile.</summary>
		public static bool UseAProfile
		{
			get { return s_UseAProfile; }
		}

		/// <summary>The user interface culture of the program (threads it starts take it).</summary>
		public static CultureInfo Culture
		{
			get { return s_Culture ?? CultureInfo.CurrentUICulture; }
		}

		/// <summary>The edition of this installation: the learning edition is licensed for one site.</summary>
		public static eSkuType SkuType
		{
			get { return SharedEnvironment.LearningEditionMode ? eSkuType.Restricted : eSkuType.Standard; }
		}

		/// <summary>
		/// True when the site number found on the connected server is the site this installation is licensed
		/// for. An unknown site number, or an installation that names no site, fails the check.
		/// </summary>
		public static bool CheckSiteNumber()
		{
			string siteNumber = SharedEnvironment.SiteNumber;
			return !string.IsNullOrEmpty(siteNumber) && !string.IsNullOrEmpty(s_LicensedSiteNumber)
				&& string.Equals(siteNumber.Trim(), s_LicensedSiteNumber, StringComparison.Ordinal);
		}

		#endregion

		#region Messages and helpers

		/// <summary>Shows an error message over the main window.</summary>
		public static void ShowErrorMessage(string message)
		{
			ShowErrorMessage(mainform != null && !mainform.IsDisposed ? mainform : null, message);
		}

		/// <summary>Shows an error message over the given window.</summary>
		public static void ShowErrorMessage(IWin32Window owner, string message)
		{
			_logger.Warn(message);
			EGMessageBox.Show(owner, message, SR.GetString("AppName"), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Generates the stored process code of a flow or task; when some items could not be carried into it,
		/// tells the user so.
		/// </summary>
		public static void GenerateCodeForCreatingAStoredProcessFromFlowAndShowWarnings(IWin32Window owner, StoredProcessFromFlowGenerator generator)
		{
			if (!generator.GenerateStoredProcessCode())
			{
				EGMessageBox.Show(owner, SR.GetString("StoredProcessFromTaskDisclaimer", CultureInfo.CurrentUICulture),
					SR.GetString("AppName"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>Adds items to the project of the main window.</summary>
		public static class Util
		{
			/// <summary>
			/// Adds a file or data set to the main window's project as the given kind of item (data, program,
			/// HTML or image, log, or another file) and returns the new element (null when it was not added).
			/// </summary>
			public static Element AddExistingItem(DNADecoder decoder, OpenAs openAs, bool autoOpen)
			{
				if (decoder == null)
					throw new ArgumentNullException("decoder");
				if (mainform == null)
					throw new InvalidOperationException("The main window is not open.");

				switch (openAs)
				{
					case OpenAs.OpenAsData:
						return mainform.AddExistingData(decoder, autoOpen);
					case OpenAs.Default:
						return mainform.AddExistingCode(decoder, autoOpen);
					case OpenAs.HTML:
					case OpenAs.Frame:
						return mainform.AddExistingFile(decoder, ExternalFileType.HTML_DUMP, autoOpen);
					case OpenAs.OpenAsOnDemandLog:
						return mainform.AddExistingFile(decoder, ExternalFileType.PLAINTEXT, autoOpen);
					default:
						ExternalFileType type = ExternalFileFilters.IsTextFile(decoder.Name) ? ExternalFileType.PLAINTEXT : ExternalFileType.FORMATTED;
						return mainform.AddExistingFile(decoder, type, autoOpen);
				}
			}
		}

		#endregion
	}
}
