// Stand-in for the maker's GARRETRA.Shared library: GARRETRAInstallation, whether the analytics system is installed on this machine.
using System;
using Microsoft.Win32;

namespace GARRETRA.Shared
{
	/// <summary>
	/// The local installation of the analytics system (needed to write its native data set files on this machine).
	/// </summary>
	public static class GARRETRAInstallation
	{
		/// <summary>
		/// True when the analytics system is registered on this machine. The in-process server stand-in
		/// is not such an installation: it writes no native data set files.
		/// </summary>
		public static bool LocalGarretraAvailable
		{
			get
			{
				try
				{
					using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GARRETRA Institute Inc.\GARRETRA"))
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
}
