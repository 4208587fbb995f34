// Stand-in for the maker's GARRETRA.Shared library: SettingsFile, a small XML file of named keys and settings.
using System;
using System.IO;
using System.Xml;

namespace GARRETRA.Shared
{
	/// <summary>
	/// The settings file in use: an XML document of keys (<see cref="SettingsKey"/>) holding named string settings.
	/// </summary>
	public static class SettingsFile
	{
		/// <summary>The file name of the program's settings file (in SharedEnvironment.ApplicationDataFolder).</summary>
		public const string EGuideSettings = "EGuideSettings.xml";

		private static XmlDocument s_Document;
		private static string s_Path;

		/// <summary>Opens the settings file at <paramref name="path"/>; a missing or unreadable file starts empty.</summary>
		public static void Create(string path)
		{
			s_Path = SharedEnvironment.LocalPath(path);
			s_Document = new XmlDocument();
			try
			{
				if (File.Exists(s_Path))
				{
					s_Document.Load(s_Path);
				}
			}
			catch (XmlException)
			{
				s_Document = new XmlDocument();
			}
			if (s_Document.DocumentElement == null)
			{
				s_Document.AppendChild(s_Document.CreateElement("Settings"));
			}
		}

		/// <summary>The root key of the open settings file.</summary>
		public static SettingsKey Settings
		{
			get
			{
				if (s_Document == null)
				{
					throw new InvalidOperationException("No settings file is open; call SettingsFile.Create first.");
				}
				return new SettingsKey(s_Document.DocumentElement);
			}
		}

		/// <summary>Writes the open settings file (its folder is created when missing).</summary>
		public static void Update()
		{
			if (s_Document == null)
			{
				throw new InvalidOperationException("No settings file is open; call SettingsFile.Create first.");
			}
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(s_Path)));
			s_Document.Save(s_Path);
		}
	}
}
