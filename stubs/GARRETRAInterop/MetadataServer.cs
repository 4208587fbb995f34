// Stand-in for the metadata server (the maker's GARRETRAInterop connection library).
// The metadata server is a host program and is not rebuilt. This in-process stand-in answers connections
// to this machine only and keeps its repository in the folder Metadata of the program's application-data
// folder: each top folder of the repository is a folder there ("Shared Data" and "My Folder" are made when
// missing), and each object is the file <name>.<type> in its folder, holding the object's content.
// No roles and no actions are defined in it.
using System;
using System.Collections.Generic;
using System.IO;
using GARRETRA.Shared;

namespace GARRETRAInterop
{
	/// <summary>
	/// A session on a metadata server: the repository's folders, the user's roles and the defined actions.
	/// </summary>
	public class MetadataServer
	{
		private readonly List<string> m_Roles = new List<string>();
		private readonly Dictionary<string, string[]> m_Actions = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

		private MetadataServer(string host, int port, string user)
		{
			Host = host;
			Port = port;
			User = user;
		}

		/// <summary>The folder that holds the repository: Metadata in the program's application-data folder.</summary>
		public static string RepositoryFolder
		{
			get { return Path.Combine(SharedEnvironment.ApplicationDataFolder, "Metadata"); }
		}

		/// <summary>Host name of the server.</summary>
		public string Host { get; private set; }

		/// <summary>Port of the server.</summary>
		public int Port { get; private set; }

		/// <summary>The user the session was opened for.</summary>
		public string User { get; private set; }

		/// <summary>Paths of the repository's top folders ("/Name"), in order of name.</summary>
		public IList<string> Folders
		{
			get
			{
				List<string> folders = new List<string>();
				foreach (string folder in Directory.GetDirectories(RepositoryFolder))
				{
					folders.Add("/" + Path.GetFileName(folder));
				}
				folders.Sort(StringComparer.OrdinalIgnoreCase);
				return folders.AsReadOnly();
			}
		}

		/// <summary>The roles the user holds.</summary>
		public IList<string> Roles
		{
			get { return m_Roles.AsReadOnly(); }
		}

		/// <summary>The defined actions, each with the roles that grant it.</summary>
		public IDictionary<string, string[]> Actions
		{
			get { return new Dictionary<string, string[]>(m_Actions, StringComparer.OrdinalIgnoreCase); }
		}

		/// <summary>
		/// The objects of a folder, each as { type, name, content }, read from their files.
		/// </summary>
		public IList<string[]> GetObjects(string folder)
		{
			List<string[]> objects = new List<string[]>();
			foreach (string file in Directory.GetFiles(FolderPath(folder)))
			{
				objects.Add(new[] { Path.GetExtension(file).TrimStart('.'), Path.GetFileNameWithoutExtension(file), File.ReadAllText(file) });
			}
			return objects;
		}

		/// <summary>
		/// Stores an object in a folder of the repository (replacing one of the same type and name).
		/// </summary>
		public void SaveObject(string folder, string type, string name, string content)
		{
			File.WriteAllText(Path.Combine(FolderPath(folder), name + "." + type), content);
		}

		/// <summary>
		/// Removes an object from a folder of the repository.
		/// </summary>
		public void DeleteObject(string folder, string type, string name)
		{
			File.Delete(Path.Combine(FolderPath(folder), name + "." + type));
		}

		/// <summary>
		/// Opens a session; only a server on this machine answers. The default top folders are made when missing.
		/// </summary>
		public static MetadataServer Connect(string host, int port, string user, string password)
		{
			if (!Workspace.IsThisMachine(host))
			{
				throw new InvalidOperationException(string.Format("No metadata server answers at {0}:{1}.", host, port));
			}
			Directory.CreateDirectory(Path.Combine(RepositoryFolder, "Shared Data"));
			Directory.CreateDirectory(Path.Combine(RepositoryFolder, "My Folder"));
			return new MetadataServer(host, port, user);
		}

		private static string FolderPath(string folder)
		{
			string path = Path.Combine(RepositoryFolder, folder);
			if (!Directory.Exists(path))
			{
				throw new InvalidOperationException(string.Format("The folder {0} does not exist in the repository.", folder));
			}
			return path;
		}
	}
}
