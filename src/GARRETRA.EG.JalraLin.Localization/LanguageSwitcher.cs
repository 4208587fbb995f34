using System.Globalization;

namespace GARRETRA.EG.JalraLin.Localization
{
	/// <summary>
	/// Facts about the user interface language.
	/// </summary>
	public static class LanguageSwitcher
	{
		/// <summary>True when the current UI culture writes right to left (the views are then mirrored).</summary>
		public static bool IsCurrentCultureRTL
		{
			get { return CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft; }
		}
	}
}
