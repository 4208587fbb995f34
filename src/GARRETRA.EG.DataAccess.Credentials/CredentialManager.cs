using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using log4net;
using GARRETRA.Shared;

namespace GARRETRA.EG.DataAccess.Credentials
{
	/// <summary>
	/// Whether the credentials the user enters are kept.
	/// </summary>
	public enum PersistMode
	{
		/// <summary>Asked for every time they are needed.</summary>
		None,
		/// <summary>Kept until the program ends.</summary>
		Session
	}

	/// <summary>
	/// Gets the credentials of servers and protected data sets: from those kept for the
	/// session, else by asking the user through the <see cref="Prompt"/> and
	/// <see cref="DataSetPrompt"/> events (the main window shows the credentials dialog).
	/// User names (never passwords) are remembered across sessions in the user table file.
	/// </summary>
	public static class CredentialManager
	{
		/// <summary>
		/// Name of the user table file in the application data folder.
		/// </summary>
		public const string UserTableFileName = "EGUsers.xml";

		private static readonly ILog _logger = LogManager.GetLogger(typeof(CredentialManager));
		private static readonly object s_Lock = new object();
		private static readonly Dictionary<string, UserPassCredentials> s_Session = new Dictionary<string, UserPassCredentials>();
		private static readonly Dictionary<string, DataSetCredentials> s_DataSetSession = new Dictionary<string, DataSetCredentials>();
		private static readonly Dictionary<string, string> s_UserNames = new Dictionary<string, string>();
		private static PersistMode s_DefaultPersistMode = PersistMode.Session;
		private static string s_UserTablePath;

		/// <summary>
		/// Raised when a server's user name and password must be asked for.
		/// </summary>
		public static event PromptEventHandler Prompt;

		/// <summary>
		/// Raised when a data set password must be asked for.
		/// </summary>
		public static event DataSetPromptEventHandler DataSetPrompt;

		/// <summary>
		/// Whether entered credentials are kept for the session; None forgets those kept.
		/// </summary>
		public static PersistMode DefaultPersistMode
		{
			get { return s_DefaultPersistMode; }
			set
			{
				lock (s_Lock)
				{
					s_DefaultPersistMode = value;
					if (value == PersistMode.None)
					{
						s_Session.Clear();
						s_DataSetSession.Clear();
					}
				}
			}
		}

		/// <summary>
		/// Reads the user names remembered from earlier sessions (the user table file under
		/// the application data folder); they are proposed when credentials are asked for.
		/// </summary>
		public static void LoadUserTable()
		{
			LoadUserTable(Path.Combine(SharedEnvironment.ApplicationDataFolder, UserTableFileName));
		}

		internal static void LoadUserTable(string path)
		{
			lock (s_Lock)
			{
				s_UserTablePath = path;
				s_UserNames.Clear();
				if (!File.Exists(path))
				{
					return;
				}
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(path);
					foreach (XmlElement node in doc.DocumentElement.SelectNodes("User"))
					{
						s_UserNames[node.GetAttribute("resource")] = node.GetAttribute("name");
					}
				}
				catch (Exception ex)
				{
					_logger.Warn("Could not read the user table " + path, ex);
				}
			}
		}

		/// <summary>
		/// The user name and password of a resource: those kept for the session, else those
		/// the user enters. Null when the user cancels or nobody can ask.
		/// </summary>
		/// <param name="resource">the server</param>
		/// <param name="retry">true when the previous credentials were refused: they are forgotten and asked for again</param>
		public static UserPassCredentials GetCredentials(Resource resource, bool retry)
		{
			string key = resource.Key;
			UserPassCredentials credentials = new UserPassCredentials();
			lock (s_Lock)
			{
				UserPassCredentials kept;
				if (retry)
				{
					s_Session.Remove(key);
				}
				else if (s_Session.TryGetValue(key, out kept))
				{
					return kept.Clone();
				}
				string userName;
				s_UserNames.TryGetValue(key, out userName);
				credentials.UserName = userName;
			}

			PromptEventHandler handler = Prompt;
			PromptEventArgs e = new PromptEventArgs(resource, credentials, retry);
			if (handler == null)
			{
				_logger.Warn("No one can ask for the credentials of " + resource.Name);
				return null;
			}
			handler(null, e);
			if (e.Cancel)
			{
				return null;
			}

			lock (s_Lock)
			{
				if (s_DefaultPersistMode == PersistMode.Session)
				{
					s_Session[key] = credentials.Clone();
				}
				RememberUserName(key, credentials.UserName);
			}
			return credentials;
		}

		/// <summary>
		/// A password of a protected data set: the one kept for the session, else the one
		/// the user enters. Null when the user cancels or nobody can ask.
		/// </summary>
		/// <param name="resource">the data set</param>
		/// <param name="password">the password level needed</param>
		/// <param name="retry">true when the previous password was refused</param>
		public static DataSetCredentials GetDataSetCredentials(Resource resource, DataSetPassword password, bool retry)
		{
			string key = resource.Key;
			lock (s_Lock)
			{
				DataSetCredentials kept;
				if (retry)
				{
					s_DataSetSession.Remove(key);
				}
				else if (s_DataSetSession.TryGetValue(key, out kept))
				{
					return kept.Clone();
				}
			}

			DataSetCredentials credentials = new DataSetCredentials();
			DataSetPromptEventHandler handler = DataSetPrompt;
			DataSetPromptEventArgs e = new DataSetPromptEventArgs(resource, credentials, retry, password);
			if (handler == null)
			{
				_logger.Warn("No one can ask for the password of " + resource.Name);
				return null;
			}
			handler(null, e);
			if (e.Cancel)
			{
				return null;
			}

			lock (s_Lock)
			{
				if (s_DefaultPersistMode == PersistMode.Session)
				{
					s_DataSetSession[key] = credentials.Clone();
				}
			}
			return credentials;
		}

		private static void RememberUserName(string key, string userName)
		{
			string known;
			if (string.IsNullOrEmpty(userName) || (s_UserNames.TryGetValue(key, out known) && known == userName))
			{
				return;
			}
			s_UserNames[key] = userName;
			if (s_UserTablePath == null)
			{
				return;
			}
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(s_UserTablePath));
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				using (XmlWriter writer = XmlWriter.Create(s_UserTablePath, settings))
				{
					writer.WriteStartElement("Users");
					foreach (KeyValuePair<string, string> user in s_UserNames)
					{
						writer.WriteStartElement("User");
						writer.WriteAttributeString("resource", user.Key);
						writer.WriteAttributeString("name", user.Value);
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
			}
			catch (Exception ex)
			{
				_logger.Warn("Could not write the user table " + s_UserTablePath, ex);
			}
		}
	}
}
