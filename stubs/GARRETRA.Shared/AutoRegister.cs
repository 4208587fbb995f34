// Stand-in for the maker's GARRETRA.Shared library: AutoRegister, whether a COM component is registered.
using System;
using Microsoft.Win32;

namespace GARRETRA.Shared
{
	/// <summary>
	/// Queries about registered COM components.
	/// </summary>
	public static class AutoRegister
	{
		/// <summary>True when the component of that CLSID (without braces) is registered on this machine.</summary>
		public static bool IsComponentAvailable(string clsid)
		{
			try
			{
				using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\{" + clsid.Trim('{', '}') + "}"))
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
