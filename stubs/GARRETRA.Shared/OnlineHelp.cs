// Stand-in for the maker's GARRETRA.Shared library: OnlineHelp, where the help files are and how they are opened.
using System;
using System.Diagnostics;
using System.IO;

namespace GARRETRA.Shared
{
	/// <summary>
	/// The program's help files; they are opened with the program the system registers for them (Process.Start).
	/// </summary>
	public static class OnlineHelp
	{
		private static string s_HelpFile = string.Empty;
		private static string s_HelpFolder = string.Empty;

		/// <summary>The file name of the language syntax help, in the help folder.</summary>
		public static string SyntaxHelpFileName { get; set; }

		/// <summary>Sets the main help file and its folder (the topic alias file is not read: topics open at the start).</summary>
		public static void ConfigureOnlineHelp(string helpFile, string helpFolder, string aliasFile)
		{
			s_HelpFile = helpFile ?? string.Empty;
			s_HelpFolder = helpFolder ?? string.Empty;
		}

		/// <summary>Opens the main help file.</summary>
		/// <exception cref="FileNotFoundException">The help file is not installed.</exception>
		public static void ShowHelp()
		{
			Open(s_HelpFile);
		}

		/// <summary>Opens the syntax help file.</summary>
		/// <exception cref="FileNotFoundException">The syntax help file is not installed.</exception>
		public static void ShowSyntaxHelp()
		{
			Open(SyntaxHelpFileName ?? string.Empty);
		}

		private static void Open(string fileName)
		{
			string path = Path.Combine(s_HelpFolder, fileName);
			if (fileName.Length == 0 || !File.Exists(path))
			{
				throw new FileNotFoundException("The help file is not installed: " + path, path);
			}
			Process.Start(path);
		}
	}
}
