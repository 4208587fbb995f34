using System.Globalization;
using System.Resources;

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// The texts of menus, tool bars and tabs, from MenuStrings.resx (embedded as
	/// "GARRETRA.EG.JalraLin.MenuStrings.resources"). Keys are dotted menu ids ("File.New.Project");
	/// the typed properties read the keys with the dots written as underscores.
	/// </summary>
	internal static class MenuStrings
	{
		private static ResourceManager s_ResourceManager;

		/// <summary>The resource manager over MenuStrings.resx.</summary>
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (s_ResourceManager == null)
				{
					s_ResourceManager = new ResourceManager("GARRETRA.EG.JalraLin.MenuStrings", typeof(MenuStrings).Assembly);
				}
				return s_ResourceManager;
			}
		}

		/// <summary>The culture the texts are read in (null: the current UI culture).</summary>
		internal static CultureInfo Culture { get; set; }

		/// <summary>Tab title of a program.</summary>
		internal static string TabView_Program { get { return ResourceManager.GetString("TabView.Program", Culture); } }

		/// <summary>Tab title of a program with unsaved changes.</summary>
		internal static string TabView_ProgramModified { get { return ResourceManager.GetString("TabView.ProgramModified", Culture); } }

		/// <summary>Tab title of a program the user may not change.</summary>
		internal static string TabView_ReadOnlyProgram { get { return ResourceManager.GetString("TabView.ReadOnlyProgram", Culture); } }
	}
}
