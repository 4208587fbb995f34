using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using log4net;
using GARRETRA.EG.DataAccess.Credentials;
using GARRETRA.Shared;

namespace GARRETRA.EG.Options
{
	/// <summary>
	/// The user's application options. They are read from and written to the options file
	/// under the application data folder; a change of the options the main window follows
	/// raises <see cref="OptionEvent"/>.
	/// </summary>
	public class EGOptions
	{
		/// <summary>
		/// Handler of the <see cref="OptionEvent"/> event.
		/// </summary>
		public delegate void OptionEventHandler(object sender, OptionEventArgs e);

		/// <summary>
		/// Name of the options file in the application data folder.
		/// </summary>
		public const string OptionsFileName = "EGOptions.xml";

		private static readonly ILog _logger = LogManager.GetLogger(typeof(EGOptions));
		private static EGOptions s_Instance;

		private string m_FileName;
		private readonly Dictionary<string, string> m_DoNotShowAgain = new Dictionary<string, string>(StringComparer.Ordinal);
		private PersistMode m_CredentialPersistMode = PersistMode.Session;
		private FileTransferModes m_TransferMode = FileTransferModes.Clear;
		private int m_MaxMRUItems = 4;
		private bool m_ProjectRecoveryEnabled = true;
		private int m_ProjectRecoveryInterval = 10;
		private string m_ProjectRecoveryPath;
		private bool m_ShowColAsLabels;

		/// <summary>
		/// Raised when an option that the application follows has changed.
		/// </summary>
		public event OptionEventHandler OptionEvent;

		#region Loading and saving

		/// <summary>
		/// The options of this application run: the last ones loaded (loaded from the options
		/// file on first use).
		/// </summary>
		public static EGOptions Instance
		{
			get { return s_Instance ?? Load(); }
		}

		/// <summary>
		/// Full path of the options file under the application data folder.
		/// </summary>
		public static string DefaultFileName
		{
			get { return Path.Combine(SharedEnvironment.ApplicationDataFolder, OptionsFileName); }
		}

		/// <summary>
		/// Reads the options file under the application data folder (defaults where it is
		/// missing or unreadable) and makes the result the current <see cref="Instance"/>.
		/// </summary>
		public static EGOptions Load()
		{
			return Load(DefaultFileName);
		}

		/// <summary>
		/// Reads the options from the given file; options it does not hold keep their defaults.
		/// </summary>
		internal static EGOptions Load(string fileName)
		{
			EGOptions options = new EGOptions();
			options.m_FileName = fileName;
			if (File.Exists(fileName))
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(fileName);
					foreach (XmlElement node in doc.DocumentElement.SelectNodes("Option"))
					{
						options.ReadOption(node.GetAttribute("name"), node.InnerText);
					}
					foreach (XmlElement node in doc.DocumentElement.SelectNodes("DoNotShowAgain"))
					{
						options.m_DoNotShowAgain[node.GetAttribute("key")] = node.InnerText;
					}
				}
				catch (Exception ex)
				{
					_logger.Warn("Could not read the options file " + fileName + "; using the defaults.", ex);
				}
			}
			s_Instance = options;
			return options;
		}

		/// <summary>
		/// Writes the options to the file they were loaded from (by default the options file
		/// under the application data folder).
		/// </summary>
		public void Save()
		{
			string fileName = m_FileName ?? DefaultFileName;
			string folder = Path.GetDirectoryName(fileName);
			if (!string.IsNullOrEmpty(folder))
			{
				Directory.CreateDirectory(folder);
			}

			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			using (XmlWriter writer = XmlWriter.Create(fileName, settings))
			{
				writer.WriteStartElement("EGOptions");
				foreach (PropertyInfo property in StoredProperties())
				{
					object value = property.GetValue(this, null);
					writer.WriteStartElement("Option");
					writer.WriteAttributeString("name", property.Name);
					writer.WriteString(Convert.ToString(value, CultureInfo.InvariantCulture));
					writer.WriteEndElement();
				}
				foreach (KeyValuePair<string, string> answer in m_DoNotShowAgain)
				{
					writer.WriteStartElement("DoNotShowAgain");
					writer.WriteAttributeString("key", answer.Key);
					writer.WriteString(answer.Value);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			m_FileName = fileName;
		}

		private static IEnumerable<PropertyInfo> StoredProperties()
		{
			foreach (PropertyInfo property in typeof(EGOptions).GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				Type type = property.PropertyType;
				if (property.CanWrite && (type == typeof(string) || type == typeof(bool) || type == typeof(int) || type.IsEnum))
				{
					yield return property;
				}
			}
		}

		private void ReadOption(string name, string text)
		{
			PropertyInfo property = typeof(EGOptions).GetProperty(name);
			if (property == null || !property.CanWrite)
			{
				_logger.WarnFormat("Unknown option '{0}' in the options file ignored.", name);
				return;
			}
			try
			{
				Type type = property.PropertyType;
				object value = type.IsEnum
					? Enum.Parse(type, text)
					: Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
				property.SetValue(this, value, null);
			}
			catch (Exception ex)
			{
				_logger.WarnFormat("Invalid value '{0}' of option '{1}' ignored: {2}", text, name, ex.Message);
			}
		}

		#endregion

		#region "Do not show again" answers

		/// <summary>
		/// The answer remembered for a message the user asked not to be shown again, or null.
		/// </summary>
		internal string GetDoNotShowAgainAnswer(string key)
		{
			string answer;
			return m_DoNotShowAgain.TryGetValue(key, out answer) ? answer : null;
		}

		/// <summary>
		/// Remembers the answer to a message the user asked not to be shown again.
		/// </summary>
		internal void SetDoNotShowAgainAnswer(string key, string answer)
		{
			m_DoNotShowAgain[key] = answer;
		}

		#endregion

		#region Options the application follows (they raise OptionEvent)

		/// <summary>
		/// Whether server credentials are kept for the session or asked for every time.
		/// </summary>
		public PersistMode CredentialPersistMode
		{
			get { return m_CredentialPersistMode; }
			set { Set(ref m_CredentialPersistMode, value, OptionEventType.CredentialPersistModeChanged); }
		}

		/// <summary>
		/// How files are transferred to and from the servers.
		/// </summary>
		public FileTransferModes TransferMode
		{
			get { return m_TransferMode; }
			set { Set(ref m_TransferMode, value, OptionEventType.TransferModeChanged); }
		}

		/// <summary>
		/// Number of entries of the recent projects and programs lists (1 to 20).
		/// </summary>
		public int MaxMRUItems
		{
			get { return m_MaxMRUItems; }
			set
			{
				if (value < 1 || value > 20)
				{
					throw new ArgumentOutOfRangeException("value", value, "The number of recent items must be between 1 and 20.");
				}
				Set(ref m_MaxMRUItems, value, OptionEventType.MaxMruItemsChanged);
			}
		}

		/// <summary>
		/// Whether a recovery copy of the open project is saved periodically.
		/// </summary>
		public bool ProjectRecoveryEnabled
		{
			get { return m_ProjectRecoveryEnabled; }
			set { Set(ref m_ProjectRecoveryEnabled, value, OptionEventType.ProjectRecoveryEnabledChanged); }
		}

		/// <summary>
		/// Minutes between two recovery copies (1 to 1440).
		/// </summary>
		public int ProjectRecoveryInterval
		{
			get { return m_ProjectRecoveryInterval; }
			set
			{
				if (value < 1 || value > 1440)
				{
					throw new ArgumentOutOfRangeException("value", value, "The recovery interval must be between 1 and 1440 minutes.");
				}
				Set(ref m_ProjectRecoveryInterval, value, OptionEventType.ProjectRecoveryIntervalChanged);
			}
		}

		/// <summary>
		/// Folder of the project recovery copies (by default ProjectRecovery under the
		/// application data folder).
		/// </summary>
		public string ProjectRecoveryPath
		{
			get { return string.IsNullOrEmpty(m_ProjectRecoveryPath) ? Path.Combine(SharedEnvironment.ApplicationDataFolder, "ProjectRecovery") : m_ProjectRecoveryPath; }
			set
			{
				if (value != ProjectRecoveryPath)
				{
					Set(ref m_ProjectRecoveryPath, value, OptionEventType.ProjectRecoveryPathChanged);
				}
			}
		}

		/// <summary>
		/// Whether columns are shown by their labels rather than their names.
		/// </summary>
		public bool ShowColAsLabels
		{
			get { return m_ShowColAsLabels; }
			set { Set(ref m_ShowColAsLabels, value, OptionEventType.ShowColAsLabelsChanged); }
		}

		private void Set<T>(ref T field, T value, OptionEventType eventType)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return;
			}
			field = value;
			OptionEventHandler handler = OptionEvent;
			if (handler != null)
			{
				handler(this, new OptionEventArgs(eventType));
			}
		}

		#endregion

		#region Other options

		/// <summary>Open data, tasks and notes when they are added to the project.</summary>
		public bool AutoDisplayData { get; set; } = true;

		/// <summary>Open the data and results a run produces.</summary>
		public bool AutoDisplayGeneratedDataOrResults { get; set; } = true;

		/// <summary>Run the Autoexec process flow of a project without asking.</summary>
		public bool AutoexecFlowAutomatic { get; set; }

		/// <summary>Warn about temporary data when the project is saved.</summary>
		public bool AutoTempDataSave { get; set; } = true;

		/// <summary>The result format whose tab is shown first.</summary>
		public ODSResultTypes DefaultResultFormat { get; set; } = ODSResultTypes.HTML;

		/// <summary>List columns in alphabetical order in the file dialogs.</summary>
		public bool DisplayColumnAlphaOrder { get; set; }

		/// <summary>Keep a project log in new projects.</summary>
		public bool EnableProjectLogForNewProjects { get; set; } = true;

		/// <summary>Produce HTML results.</summary>
		public bool HtmlGenerate { get; set; } = true;

		/// <summary>Program of the external HTML viewer.</summary>
		public string HtmlPreferredViewerPath { get; set; } = string.Empty;

		/// <summary>Style of HTML results.</summary>
		public string HtmlStyleName { get; set; } = "Default";

		/// <summary>Viewer of HTML results.</summary>
		public ViewerType HtmlViewer { get; set; } = ViewerType.Unspecified;

		/// <summary>Submit <see cref="OnServerConnectGARRETRACode"/> when a server session starts.</summary>
		public bool InsertGARRETRACodeOnServerConnect { get; set; }

		/// <summary>Code submitted when a server session starts.</summary>
		public string OnServerConnectGARRETRACode { get; set; } = string.Empty;

		/// <summary>What opening an importable data file does.</summary>
		public OpenImportableDataAction OpenImportableData { get; set; } = OpenImportableDataAction.CopyIntoProject;

		/// <summary>Produce PDF results.</summary>
		public bool PdfGenerate { get; set; }

		/// <summary>Program of the external PDF viewer.</summary>
		public string PdfPreferredViewerPath { get; set; } = string.Empty;

		/// <summary>Viewer of PDF results.</summary>
		public ViewerType PdfViewer { get; set; } = ViewerType.Unspecified;

		/// <summary>Start the default file name of an export with the project name.</summary>
		public bool ProjectNameInSaveAs { get; set; }

		/// <summary>Also update the linked files when a recovery copy is saved.</summary>
		public bool ProjectRecoveryUpdateLinked { get; set; }

		/// <summary>Whether results of a rerun replace the old ones.</summary>
		public ReplaceMode ReplaceResults { get; set; } = ReplaceMode.Ask;

		/// <summary>Results larger than this many megabytes open outside the program.</summary>
		public int ResultsSizeThreshold { get; set; } = 10;

		/// <summary>Produce RTF results.</summary>
		public bool RtfGenerate { get; set; }

		/// <summary>Program of the external RTF viewer.</summary>
		public string RtfPreferredViewerPath { get; set; } = string.Empty;

		/// <summary>Viewer of RTF results.</summary>
		public ViewerType RtfViewer { get; set; } = ViewerType.Unspecified;

		/// <summary>Result destination of stored processes.</summary>
		public OdsDestination StoredProcessOdsDestination { get; set; } = OdsDestination.Html;

		/// <summary>The stored process manager's remembered defaults.</summary>
		public string StoredProcessUIDefaults { get; set; } = string.Empty;

		#endregion
	}
}
