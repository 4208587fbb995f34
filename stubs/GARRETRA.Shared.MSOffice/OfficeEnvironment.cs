// Stand-in for the maker's GARRETRA.Shared.MSOffice library: OfficeEnvironment, which Microsoft Office applications are installed.
using System;
using Microsoft.Win32;

namespace GARRETRA.Shared.MSOffice
{
	/// <summary>
	/// The Office applications the program can send results to.
	/// </summary>
	public static class OfficeEnvironment
	{
		/// <summary>Microsoft Word.</summary>
		public static readonly OfficeApplication Word = new OfficeApplication("Word.Application");

		/// <summary>Microsoft Excel.</summary>
		public static readonly OfficeApplication Excel = new OfficeApplication("Excel.Application");

		/// <summary>Microsoft PowerPoint.</summary>
		public static readonly OfficeApplication PowerPoint = new OfficeApplication("PowerPoint.Application");

		/// <summary>
		/// One Office application, found through its automation class in the registry.
		/// </summary>
		public class OfficeApplication
		{
			private readonly string m_ProgId;

			internal OfficeApplication(string progId)
			{
				m_ProgId = progId;
			}

			/// <summary>True when the application's automation class is registered on this machine.</summary>
			public bool IsAvailable
			{
				get
				{
					try
					{
						using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(m_ProgId))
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

			/// <summary>The installed version; this stand-in recognises none, so UNKNOWN.</summary>
			public OfficeVersion Version
			{
				get { return OfficeVersion.UNKNOWN; }
			}
		}
	}
}
