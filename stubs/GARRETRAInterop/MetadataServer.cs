// Stand-in for the metadata server (the maker's GARRETRAInterop connection library).
// The metadata server is a host program and is not rebuilt. This in-process stand-in answers connections
// to this machine only and holds an empty repository: no folders, no roles and no actions are defined in it.
using System;
using System.Collections.Generic;

namespace GARRETRAInterop
{
	/// <summary>
	/// A session on a metadata server: the repository's folders, the user's roles and the defined actions.
	/// </summary>
	public class MetadataServer
	{
		private readonly List<string> m_Folders = new List<string>();
		private readonly List<string> m_Roles = new List<string>();
		private readonly Dictionary<string, string[]> m_Actions = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, List<string[]>> m_Objects = new Dictionary<string, List<string[]>>(StringComparer.Ordinal);

		private MetadataServer(string host, int port, string user)
		{
			Host = host;
			Port = port;
			User = user;
		}

		/// <summary>Host name of the server.</summary>
		public string Host { get; private set; }

		/// <summary>Port of the server.</summary>
		public int Port { get; private set; }

		/// <summary>The user the session was opened for.</summary>
		public string User { get; private set; }

		/// <summary>Paths of the repository's top folders.</summary>
		public IList<string> Folders
		{
			get { return m_Folders.AsReadOnly(); }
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
		/// The objects of a folder, each as { type, name, content }.
		/// </summary>
		public IList<string[]> GetObjects(string folder)
		{
			lock (m_Objects)
			{
				List<string[]> objects;
				return m_Objects.TryGetValue(folder, out objects) ? objects.ToArray() : new string[0][];
			}
		}

		/// <summary>
		/// Stores an object in a folder of the repository (replacing one of the same type and name).
		/// </summary>
		public void SaveObject(string folder, string type, string name, string content)
		{
			if (!m_Folders.Contains(folder))
			{
				throw new InvalidOperationException(string.Format("The folder {0} does not exist in the repository.", folder));
			}
			lock (m_Objects)
			{
				List<string[]> objects;
				if (!m_Objects.TryGetValue(folder, out objects))
				{
					m_Objects[folder] = objects = new List<string[]>();
				}
				objects.RemoveAll(o => o[0] == type && o[1] == name);
				objects.Add(new[] { type, name, content });
			}
		}

		/// <summary>
		/// Opens a session; only a server on this machine answers.
		/// </summary>
		public static MetadataServer Connect(string host, int port, string user, string password)
		{
			if (!Workspace.IsThisMachine(host))
			{
				throw new InvalidOperationException(string.Format("No metadata server answers at {0}:{1}.", host, port));
			}
			return new MetadataServer(host, port, user);
		}
	}
}
