// Stand-in for the maker's GARRETRA.Shared library: ShlwApi, the shell's file-association queries (read from the registry).
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace GARRETRA.Shared
{
	/// <summary>
	/// Which program the system registers for a file extension (HKEY_CLASSES_ROOT); empty when none is.
	/// </summary>
	public static class ShlwApi
	{
		/// <summary>The path of the program that opens files with the extension (e.g. ".txt"); empty when none is registered.</summary>
		public static string GetExecutableRegisteredForExtension(string extension)
		{
			string command = ReadClassValue(extension, @"shell\open\command");
			if (command.Length == 0)
			{
				return string.Empty;
			}
			command = command.Trim();
			if (command.StartsWith("\"", StringComparison.Ordinal))
			{
				int end = command.IndexOf('"', 1);
				return end > 0 ? command.Substring(1, end - 1) : command.Substring(1);
			}
			int space = command.IndexOf(' ');
			return space > 0 ? command.Substring(0, space) : command;
		}

		/// <summary>The display name of the program that opens files with the extension; empty when none is registered.</summary>
		public static string GetFriendlyAppNameByExtension(string extension)
		{
			string exe = GetExecutableRegisteredForExtension(extension);
			if (exe.Length == 0)
			{
				return string.Empty;
			}
			try
			{
				string description = File.Exists(exe) ? FileVersionInfo.GetVersionInfo(exe).FileDescription : null;
				return string.IsNullOrEmpty(description) ? Path.GetFileNameWithoutExtension(exe) : description;
			}
			catch (Exception)
			{
				return Path.GetFileNameWithoutExtension(exe);
			}
		}

		private static string ReadClassValue(string extension, string subKey)
		{
			try
			{
				using (RegistryKey ext = Registry.ClassesRoot.OpenSubKey(extension))
				{
					string progId = ext == null ? null : ext.GetValue(string.Empty) as string;
					if (string.IsNullOrEmpty(progId))
					{
						return string.Empty;
					}
					using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(progId + "\\" + subKey))
					{
						return (key == null ? null : key.GetValue(string.Empty) as string) ?? string.Empty;
					}
				}
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}
	}
}
