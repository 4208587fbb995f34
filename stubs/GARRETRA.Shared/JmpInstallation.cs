// Stand-in for the maker's GARRETRA.Shared library: JmpInstallation, whether the JMP statistics program is installed.
using System;
using Microsoft.Win32;

namespace GARRETRA.Shared
{
	/// <summary>
	/// The local installation of JMP.
	/// </summary>
	public static class JmpInstallation
	{
		/// <summary>True when JMP's automation server is registered on this machine.</summary>
		public static bool IsJmpAvailable()
		{
			try
			{
				using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"JMP.Application"))
				{
					return key != null;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
