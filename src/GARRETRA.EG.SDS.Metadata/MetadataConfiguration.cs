using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GARRETRA.EG.SDS.Model;
using GARRETRA.Shared;
using log4net;

namespace GARRETRA.EG.SDS.Metadata
{
	/// <summary>
	/// The metadata profiles, kept in the settings file Profiles.xml of the application data folder
	/// (none is defined by default), and the active one. The "Null Provider" is always listed: with it the
	/// program runs without a metadata connection.
	/// </summary>
	public class MetadataConfiguration
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(MetadataConfiguration));
		private readonly string m_SettingsFile;
		private readonly Dictionary<string, Provider> m_Providers = new Dictionary<string, Provider>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Raised before the active profile changes; a handler may cancel.</summary>
		public event ProviderChangeDelegate ProviderChanging;

		/// <summary>Raised after a profile became active (connected or, for the null profile, not).</summary>
		public event ProviderConnectionDelegate ProviderConnected;

		/// <summary>Reads the profiles from <paramref name="settingsFile"/> (absent: none).</summary>
		public MetadataConfiguration(string settingsFile)
		{
			m_SettingsFile = settingsFile;
			NullProvider nullProvider = new NullProvider();
			m_Providers[nullProvider.Name] = nullProvider;
			ActiveProvider = nullProvider;
			Status = eState.OK;
			if (!System.IO.File.Exists(settingsFile))
			{
				return;
			}
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(settingsFile);
				foreach (XmlElement p in doc.DocumentElement.SelectNodes("Profile"))
				{
					int port;
					Provider provider = new Provider(p.GetAttribute("name"), p.GetAttribute("host"),
						int.TryParse(p.GetAttribute("port"), out port) ? port : Provider.DefaultPort, p.GetAttribute("user"));
					m_Providers[provider.Name] = provider;
				}
				DefaultProviderName = doc.DocumentElement.GetAttribute("default");
				Provider defaultProvider;
				if (m_Providers.TryGetValue(DefaultProviderName, out defaultProvider))
				{
					ActiveProvider = defaultProvider;
				}
			}
			catch (Exception e)
			{
				_logger.Error("MetadataConfiguration() - cannot read " + settingsFile, e);
				Status = eState.CONFIG_ERROR;
			}
		}

		/// <summary>The profiles file under the application data folder.</summary>
		internal static string DefaultSettingsFile
		{
			get
			{
				string folder = SharedEnvironment.ApplicationDataFolder;
				return Path.Combine(string.IsNullOrEmpty(folder) ? AppDomain.CurrentDomain.BaseDirectory : folder, "Profiles.xml");
			}
		}

		/// <summary>The profiles by name, the null profile included.</summary>
		public Dictionary<string, Provider> Providers
		{
			get { return m_Providers; }
		}

		/// <summary>The active profile (the null profile when none).</summary>
		public Provider ActiveProvider { get; private set; }

		/// <summary>The profile made active at start.</summary>
		public string DefaultProviderName { get; set; }

		/// <summary>Whether the profiles file could be read.</summary>
		public eState Status { get; private set; }

		/// <summary>
		/// Makes <paramref name="provider"/> active: raises ProviderChanging (a handler may cancel), closes the
		/// current profile's session, connects the new one and raises ProviderConnected.
		/// </summary>
		/// <exception cref="MetadataException">The connection failed, or a profile is asked for in restricted mode.</exception>
		public void SetActiveProvider(Provider provider)
		{
			if (provider == null)
			{
				throw new ArgumentNullException("provider");
			}
			if (Broker.RestrictMode && !(provider is NullProvider))
			{
				throw new MetadataException(eErrorCodes.CONNECT_FAILED, "This edition works without a metadata server.");
			}
			ProviderChangeEventArgs args = new ProviderChangeEventArgs(provider);
			ProviderChangeDelegate changing = ProviderChanging;
			if (changing != null && provider != ActiveProvider)
			{
				changing(this, args);
			}
			if (args.Cancel)
			{
				return;
			}
			if (ActiveProvider != provider)
			{
				ActiveProvider.Disconnect();
			}
			provider.Connect();
			ActiveProvider = provider;
			ProviderConnectionDelegate connected = ProviderConnected;
			if (connected != null)
			{
				connected(this, provider);
			}
		}

		/// <summary>Writes the profiles (without passwords) and the default profile to the settings file.</summary>
		public void Save()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("Profiles");
			doc.AppendChild(root);
			root.SetAttribute("default", DefaultProviderName ?? string.Empty);
			foreach (Provider provider in m_Providers.Values)
			{
				if (!(provider is NullProvider))
				{
					XmlElement p = doc.CreateElement("Profile");
					p.SetAttribute("name", provider.Name);
					p.SetAttribute("host", provider.Host);
					p.SetAttribute("port", provider.Port.ToString(System.Globalization.CultureInfo.InvariantCulture));
					p.SetAttribute("user", provider.User ?? string.Empty);
					root.AppendChild(p);
				}
			}
			Directory.CreateDirectory(Path.GetDirectoryName(m_SettingsFile));
			doc.Save(m_SettingsFile);
		}
	}
}
