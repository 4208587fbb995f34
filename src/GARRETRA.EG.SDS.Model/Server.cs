using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GARRETRA.Shared;
using GARRETRAInterop;
using log4net;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// An analytics server of Servers.xml: its workspace session (<see cref="GARRETRAWorkspace"/>), its libraries
	/// (folders whose data sets are the files &lt;member&gt;.csv) and its files.
	/// </summary>
	public class Server : Connectable
	{
		/// <summary>
		/// The kind of file system the server has.
		/// </summary>
		public enum eFileSystem
		{
			/// <summary>Windows (drive letters, backslashes).</summary>
			WINDOWS,
			/// <summary>UNIX (one tree, slashes).</summary>
			UNIX,
			/// <summary>z/OS data sets (cannot be opened as files).</summary>
			MVS
		}

		private static readonly ILog _logger = LogManager.GetLogger(typeof(Server));
		private readonly List<KeyValuePair<string, string>> m_LibraryFolders;
		private readonly string m_FilesFolder;
		private Workspace m_Workspace;

		internal Server(string name, string host, string filesFolder, List<KeyValuePair<string, string>> libraryFolders, eLoginStyle loginStyle)
			: base(name, string.IsNullOrEmpty(host) ? "localhost" : host, loginStyle)
		{
			m_LibraryFolders = libraryFolders;
			// A null files folder falls back to the user's profile folder, so Files and
			// GetFileObject always have a root.
			m_FilesFolder = filesFolder ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			// The setter is private and this is its only assignment, so the warning is always
			// empty.
			SetinitWarning = string.Empty;
		}

		/// <summary>The name of the server new programs and data go to (the default of Servers.xml).</summary>
		public static string DefaultServerName
		{
			get { return new Broker().Root.DefaultServerName; }
		}

		/// <summary>The culture the client asks the server sessions to use.</summary>
		public static CultureInfo CultureInfo { get; set; }

		/// <summary>The server's file system (the servers run on this machine).</summary>
		public eFileSystem FileSystem
		{
			// Taken from this process's path separator, which holds because the servers run on
			// this machine; MVS is never returned.
			get { return Path.DirectorySeparatorChar == '\\' ? eFileSystem.WINDOWS : eFileSystem.UNIX; }
		}

		/// <summary>
		/// The licence expiry warning the server reported when the session started; empty when none
		/// (the stand-in server reports none).
		/// </summary>
		public string SetinitWarning { get; private set; }

		/// <summary>
		/// The libraries: when connected, those assigned in the session; otherwise those of Servers.xml.
		/// </summary>
		public Collection Libraries
		{
			get
			{
				Collection libraries = new Collection();
				// Read the field once so the check and the loop use the same session even if
				// DoDisconnect clears the field meanwhile.
				Workspace workspace = m_Workspace;
				if (IsConnected && workspace != null)
				{
					foreach (string libref in workspace.Librefs)
					{
						libraries.Add(new Library(libref, workspace.GetLibraryPath(libref), this));
					}
				}
				else
				{
					foreach (KeyValuePair<string, string> library in m_LibraryFolders)
					{
						libraries.Add(new Library(library.Key, library.Value, this));
					}
				}
				return libraries;
			}
		}

		/// <summary>The folder the server's files are browsed from.</summary>
		public Folder Files
		{
			get { return new Folder("Files", m_FilesFolder, this); }
		}

		/// <summary>The libraries, then the Files folder.</summary>
		public override Collection Children
		{
			get
			{
				Collection children = Libraries;
				// Libraries builds a new collection on every call, so adding Files here changes
				// nothing the server keeps.
				children.Add(Files);
				return children;
			}
		}

		/// <summary>
		/// The session on the server, connecting first when needed.
		/// </summary>
		/// <exception cref="SDSException">NO_GARRETRA_WORKSPACE when no session can be opened.</exception>
		public Workspace GARRETRAWorkspace()
		{
			Connect();
			Workspace workspace = m_Workspace;
			// Still null after Connect means no session; callers get NO_GARRETRA_WORKSPACE, never
			// a null workspace.
			if (workspace == null)
			{
				throw new SDSException(eErrorCodes.NO_GARRETRA_WORKSPACE, string.Format("The server {0} has no session.", Name));
			}
			return workspace;
		}

		/// <summary>A file or folder under the server's files, or null when it does not exist.</summary>
		internal Base GetFileObject(string fullPath)
		{
			if (string.IsNullOrEmpty(fullPath))
			{
				return null;
			}
			// GetFullPath resolves relative and ".." parts; trimming the separator makes
			// "C:\Work\" and "C:\Work" compare equal.
			fullPath = Path.GetFullPath(fullPath).TrimEnd(Path.DirectorySeparatorChar);
			if (fullPath == Path.GetFullPath(m_FilesFolder).TrimEnd(Path.DirectorySeparatorChar))
			{
				// The Files folder itself, under its server as the server lists it.
				return Files;
			}
			string folder = Path.GetDirectoryName(fullPath);
			// GetDirectoryName gives null for a root, so a root's parent is the server itself;
			// other parents are built from the path alone.
			Base parent = folder == null ? (Base)this : new Folder(Path.GetFileName(folder), folder, this);
			if (Directory.Exists(fullPath))
			{
				return new Folder(Path.GetFileName(fullPath), fullPath, parent);
			}
			// System.IO.File is spelled out because File here is the model's file type; a path
			// that is neither folder nor file gives null.
			return System.IO.File.Exists(fullPath) ? new File(fullPath, parent) : null;
		}

		/// <summary>DNA type of a server.</summary>
		protected internal override string DNAType
		{
			get { return ServerType; }
		}

		/// <summary>
		/// Starts a session for the login: WORK in a temporary folder, then the libraries of Servers.xml (their folders
		/// are made when missing).
		/// </summary>
		protected override void DoConnect(string user, string password)
		{
			// Only this machine can host a session; any other host fails before a folder is made.
			if (!Workspace.IsThisMachine(Host))
			{
				throw new SDSException(eErrorCodes.CONNECT_FAILED, string.Format("No server answers at {0}.", Host));
			}
			Workspace workspace;
			try
			{
				string tempRoot = SharedEnvironment.ApplicationTempFolder;
				// An empty application temp folder falls back to the system temp path;
				// CreateDirectory does nothing when the folder exists.
				if (string.IsNullOrEmpty(tempRoot))
				{
					tempRoot = Path.GetTempPath();
				}
				Directory.CreateDirectory(tempRoot);
				workspace = new Workspace(tempRoot, user, password);
			}
			catch (Exception e)
			{
				// Any failure starting the session becomes NO_GARRETRA_WORKSPACE with the original
				// as inner exception; m_Workspace is left as it was.
				throw new SDSException(eErrorCodes.NO_GARRETRA_WORKSPACE, string.Format("The server {0} cannot start a session: {1}", Name, e.Message), e);
			}
			foreach (KeyValuePair<string, string> library in m_LibraryFolders)
			{
				// A library that cannot be made or assigned is only logged, so one bad folder does
				// not stop the session; it is then missing from Libraries while connected.
				try
				{
					Directory.CreateDirectory(library.Value);
					workspace.AssignLibrary(library.Key, library.Value);
				}
				catch (Exception e)
				{
					_logger.Warn(string.Format("DoConnect() - library {0} not assigned", library.Key), e);
				}
			}
			// Set only after every library is tried, so readers never see a half-built session.
			m_Workspace = workspace;
		}

		/// <summary>Ends the session (its WORK folder is deleted).</summary>
		protected override void DoDisconnect()
		{
			Workspace workspace = m_Workspace;
			// The field is cleared before Close, so Libraries and GARRETRAWorkspace stop using the
			// session even if Close throws.
			m_Workspace = null;
			if (workspace != null)
			{
				workspace.Close();
			}
		}
	}
}
