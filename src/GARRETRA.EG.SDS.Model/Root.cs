using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GARRETRA.EG.SDS.Metadata;
using GARRETRA.Shared;
using log4net;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// The top of the server model: the servers (its own items), read from the settings file Servers.xml
	/// beside the program, and what the metadata repository of the active profile holds.
	/// </summary>
	public class Root : Collection
	{
		/// <summary>Name of the settings file that lists the servers.</summary>
		public const string SettingsFileName = "Servers.xml";

		private static readonly ILog _logger = LogManager.GetLogger(typeof(Root));

		internal Root(string settingsFile)
		{
			Load(settingsFile);
		}

		/// <summary>The servers (the same objects as this collection's items).</summary>
		public Collection Servers
		{
			get { return this; }
		}

		/// <summary>The name of the server new work goes to by default.</summary>
		public string DefaultServerName { get; private set; }

		/// <summary>The actions defined in the metadata repository, each knowing whether the user may do it.</summary>
		public Collection Actions
		{
			get
			{
				Collection actions = new Collection();
				GARRETRAInterop.MetadataServer session = MetadataHelper.ActiveSession;
				if (session != null)
				{
					HashSet<string> roles = new HashSet<string>(session.Roles, StringComparer.OrdinalIgnoreCase);
					foreach (KeyValuePair<string, string[]> action in session.Actions)
					{
						actions.Add(new Action(action.Key, roles.Overlaps(action.Value)));
					}
				}
				return actions;
			}
		}

		/// <summary>The publishing channels defined in the metadata repository (folders named Channels).</summary>
		public Collection Channels
		{
			get
			{
				Collection channels = new Collection();
				foreach (OMFolder folder in GetDeferredCollection(typeof(OMFolder)))
				{
					if (string.Equals(folder.Name, "Channels", StringComparison.OrdinalIgnoreCase))
					{
						foreach (Base item in folder.Children)
						{
							channels.Add(item);
						}
					}
				}
				return channels;
			}
		}

		/// <summary>
		/// Reads a part of the model that is not read at start: the top folders of the metadata repository
		/// (<see cref="OMFolder"/>), empty when no profile is connected.
		/// </summary>
		public Collection GetDeferredCollection(Type type)
		{
			if (type != typeof(OMFolder))
			{
				throw new ArgumentException("Only the OMFolder hierarchy is read on request.", "type");
			}
			Collection folders = new Collection();
			GARRETRAInterop.MetadataServer session = MetadataHelper.ActiveSession;
			if (session != null)
			{
				foreach (string path in session.Folders)
				{
					folders.Add(new OMFolder(path.TrimStart('/'), null));
				}
			}
			return folders;
		}

		/// <summary>Finds a metadata object by its path ("/Folder/Name"), or null.</summary>
		internal Base FindMetadataObject(string path)
		{
			Collection level = GetDeferredCollection(typeof(OMFolder));
			Base found = null;
			foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				found = level == null ? null : level[part];
				level = found == null ? null : found.Children;
			}
			return found;
		}

		/// <summary>
		/// Reads the servers from a settings file; without the file, one server "Local" with WORK only.
		/// </summary>
		internal void Load(string settingsFile)
		{
			Clear();
			DefaultServerName = null;
			if (System.IO.File.Exists(settingsFile))
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(settingsFile);
					foreach (XmlElement s in doc.DocumentElement.SelectNodes("Server"))
					{
						List<KeyValuePair<string, string>> libraries = new List<KeyValuePair<string, string>>();
						foreach (XmlElement l in s.SelectNodes("Library"))
						{
							libraries.Add(new KeyValuePair<string, string>(l.GetAttribute("name").ToUpperInvariant(), FullPath(l.GetAttribute("path"))));
						}
						string files = s.GetAttribute("files");
						Add(new Server(s.GetAttribute("name"), s.GetAttribute("host"), files.Length == 0 ? null : FullPath(files), libraries,
							s.GetAttribute("login") == "prompt" ? Connectable.eLoginStyle.USER_PASSWORD : Connectable.eLoginStyle.INTEGRATED));
					}
					DefaultServerName = doc.DocumentElement.GetAttribute("default");
				}
				catch (Exception e)
				{
					_logger.Error("Load() - cannot read " + settingsFile, e);
					Clear();
				}
			}
			if (Count == 0)
			{
				Add(new Server("Local", "localhost", null, new List<KeyValuePair<string, string>>(), Connectable.eLoginStyle.INTEGRATED));
			}
			if (string.IsNullOrEmpty(DefaultServerName) || !Contains(DefaultServerName))
			{
				DefaultServerName = this[0].Name;
			}
		}

		private static string FullPath(string path)
		{
			path = Environment.ExpandEnvironmentVariables(path);
			if (!Path.IsPathRooted(path))
			{
				string baseFolder = SharedEnvironment.ApplicationDataFolder;
				path = Path.Combine(string.IsNullOrEmpty(baseFolder) ? AppDomain.CurrentDomain.BaseDirectory : baseFolder, path);
			}
			return Path.GetFullPath(path);
		}
	}
}
