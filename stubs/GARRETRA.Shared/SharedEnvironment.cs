// Stand-in for the maker's GARRETRA.Shared library: SharedEnvironment, the program's folders and the facts about this installation.
using System;
using System.IO;
using Microsoft.Win32;

namespace GARRETRA.Shared
{
	/// <summary>
	/// The program's folders (created when missing) and what this installation offers.
	/// </summary>
	public static class SharedEnvironment
	{
		private static string s_SiteNumber = string.Empty;

		/// <summary>The user's settings folder: &lt;application data&gt;/GARRETRA/JalraLin.</summary>
		public static string ApplicationDataFolder
		{
			get { return Ensure(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GARRETRA", "JalraLin")); }
		}

		/// <summary>The program's temporary folder: &lt;temp&gt;/JalraLin-&lt;user&gt;.</summary>
		public static string ApplicationTempFolder
		{
			get { return Ensure(Path.Combine(Path.GetTempPath(), "JalraLin-" + Environment.UserName)); }
		}

		/// <summary>The folder of the help files: Help beside the program.</summary>
		public static string HelpFolder
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help"); }
		}

		/// <summary>The user's documents folder (the home folder where there is none).</summary>
		public static string PersonalFolder
		{
			get
			{
				string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				return string.IsNullOrEmpty(folder) ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) : folder;
			}
		}

		/// <summary>The name of the program registered for HTML files, or "Web Browser" when none is registered.</summary>
		public static string HtmlSystemViewer
		{
			get
			{
				string name = ShlwApi.GetFriendlyAppNameByExtension(".html");
				return string.IsNullOrEmpty(name) ? "Web Browser" : name;
			}
		}

		/// <summary>True when a mail (MAPI) client is registered on this machine.</summary>
		public static bool IsMailAvailable
		{
			get
			{
				try
				{
					using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\Mail"))
					{
						return key != null && !string.IsNullOrEmpty(key.GetValue(string.Empty) as string);
					}
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		/// <summary>True for the learning edition; this installation is the standard edition.</summary>
		public static bool LearningEditionMode
		{
			get { return false; }
		}

		/// <summary>True when the program runs as a hosted (on-demand) service; this installation is a desktop one.</summary>
		public static bool OnDemandMode
		{
			get { return false; }
		}

		/// <summary>True for the hosted edition for professionals; this installation is a desktop one.</summary>
		public static bool OnDemandForProsMode
		{
			get { return false; }
		}

		/// <summary>The licence site number found on a server; empty until one is found.</summary>
		public static string SiteNumber
		{
			get { return s_SiteNumber; }
			set { s_SiteNumber = value ?? string.Empty; }
		}

		/// <summary>Creates the settings and temporary folders when missing.</summary>
		public static void InitializeFolders()
		{
			Ensure(ApplicationDataFolder);
			Ensure(ApplicationTempFolder);
		}

		/// <summary>A path written with Windows separators ('\\'), with this system's separator.</summary>
		internal static string LocalPath(string path)
		{
			return path == null || Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
		}

		private static string Ensure(string folder)
		{
			Directory.CreateDirectory(folder);
			return folder;
		}
	}
}
