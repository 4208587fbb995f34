using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using GARRETRA.EG.DataAccess.Credentials;
using GARRETRA.EG.InstallInfo;
using GARRETRA.EG.SDS.Metadata;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// The door to the server model. Every <c>new Broker()</c> gives the same model (shared static state):
	/// the servers of Servers.xml, the metadata profiles and the connection events.
	/// </summary>
	public class Broker
	{
		/// <summary>Action ID of data exploration (append, query on data).</summary>
		public const string DataExplorationID = "DataExploration";
		/// <summary>Action ID of publishing.</summary>
		public const string PublishingID = "Publishing";
		/// <summary>Action ID of choosing the server a job runs on.</summary>
		public const string JobExecutionID = "JobExecution";

		private static readonly object s_Lock = new object();
		private static Root s_Root;
		private static MetadataConfiguration s_MetadataConfiguration;
		private static IDatasetCopy s_DatasetCopy;
		private static File.eAccessMode s_TransferMode = File.eAccessMode.HIGH_LEVEL;

		/// <summary>Raised when a server starts connecting, has connected or has disconnected (sender: the server).</summary>
		public static event EventHandler StateChanged;
		/// <summary>Raised before a server disconnects (sender: the server); setting Cancel keeps it connected.</summary>
		public static event BrokerEventHandler BeforeServerDisconnect;
		/// <summary>Raised after a server has disconnected (sender: the server).</summary>
		public static event EventHandler AfterServerDisconnect;
		/// <summary>Raised when a broker property changes (args: <see cref="PropertyEventArgs"/>).</summary>
		public static event EventHandler PropertyChanged;
		/// <summary>Raised when a server that asks for a login is connecting.</summary>
		public static event CredentialsHandler CredentialsRequired;

		/// <summary>The servers and what the metadata repository holds.</summary>
		public Root Root
		{
			get
			{
				lock (s_Lock)
				{
					if (s_Root == null)
					{
						Root root = new Root(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Root.SettingsFileName));
						// Sessions end with the program: their WORK folders are deleted.
						AppDomain.CurrentDomain.ProcessExit += delegate
						{
							foreach (Connectable server in root)
							{
								server.Close();
							}
						};
						s_Root = root;
					}
					return s_Root;
				}
			}
		}

		/// <summary>The metadata profiles and the active one.</summary>
		public MetadataConfiguration MetadataConfiguration
		{
			get
			{
				lock (s_Lock)
				{
					if (s_MetadataConfiguration == null)
					{
						s_MetadataConfiguration = new MetadataConfiguration(MetadataConfiguration.DefaultSettingsFile);
					}
					return s_MetadataConfiguration;
				}
			}
		}

		/// <summary>The application's handler for copying a data set dropped on a library.</summary>
		public IDatasetCopy DatasetCopy
		{
			get { return s_DatasetCopy; }
			set { s_DatasetCopy = value; }
		}

		/// <summary>Learning edition: no metadata profile can be connected.</summary>
		public static bool RestrictMode { get; set; }

		/// <summary>The application's helper about installed products.</summary>
		public static GARRETRAProductsHelper GARRETRAProducts { get; set; }

		/// <summary>Name and version of the client software, as the servers are told.</summary>
		public static string SoftwareComponent { get; set; }

		/// <summary>The culture of the user interface.</summary>
		public static CultureInfo UICulture { get; set; }

		/// <summary>How files are moved between client and servers; a change raises <see cref="PropertyChanged"/>.</summary>
		public static File.eAccessMode TransferMode
		{
			get { return s_TransferMode; }
			set
			{
				if (s_TransferMode != value)
				{
					s_TransferMode = value;
					EventHandler handler = PropertyChanged;
					if (handler != null)
					{
						handler(null, new PropertyEventArgs("TransferMode", value.ToString()));
					}
				}
			}
		}

		internal static void OnStateChanged(Connectable sender)
		{
			EventHandler handler = StateChanged;
			if (handler != null)
			{
				handler(sender, EventArgs.Empty);
			}
		}

		internal static bool OnBeforeServerDisconnect(Connectable sender)
		{
			CancelEventArgs args = new CancelEventArgs();
			BrokerEventHandler handler = BeforeServerDisconnect;
			if (handler != null)
			{
				handler(sender, args);
			}
			return !args.Cancel;
		}

		internal static void OnAfterServerDisconnect(Connectable sender)
		{
			EventHandler handler = AfterServerDisconnect;
			if (handler != null)
			{
				handler(sender, EventArgs.Empty);
			}
		}

		/// <summary>Asks the application for a login; false when the user cancelled.</summary>
		internal static bool OnCredentialsRequired(Connectable sender, ref string user, ref string password)
		{
			CredentialsHandler handler = CredentialsRequired;
			bool canceled = false;
			if (handler != null)
			{
				handler(sender, new Resource(ResourceType.Server, sender.Name), sender.LoginStyle, ref user, ref password, out canceled);
			}
			return !canceled;
		}
	}
}
