using System;
using System.IO;
using GARRETRA.Shared;

namespace GARRETRA.EG.Controls.StyleEditor
{
	/// <summary>
	/// The folders that hold style sheets.
	/// </summary>
	public static class StyleLocations
	{
		/// <summary>
		/// The style sheets shipped with the program (the Styles folder beside it).
		/// </summary>
		public static string BuiltInStylesFolder
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Styles"); }
		}

		/// <summary>
		/// The user's own style library (the Styles folder of the application data).
		/// </summary>
		internal static string MyStylesFolder
		{
			get { return Path.Combine(SharedEnvironment.ApplicationDataFolder, "Styles"); }
		}
	}
}
