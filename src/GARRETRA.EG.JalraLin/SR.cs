using System.Globalization;
using System.Resources;

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// The program's messages and labels, read by key from SR.resx
	/// (embedded as "GARRETRA.EG.JalraLin.SR.resources").
	/// </summary>
	internal static class SR
	{
		private static readonly ResourceManager s_Resources = new ResourceManager("GARRETRA.EG.JalraLin.SR", typeof(SR).Assembly);

		/// <summary>The text of a key in the current UI culture; the key itself when there is no such entry.</summary>
		internal static string GetString(string name)
		{
			return GetString(name, null);
		}

		/// <summary>The text of a key in the given culture; the key itself when there is no such entry.</summary>
		internal static string GetString(string name, CultureInfo culture)
		{
			return s_Resources.GetString(name, culture) ?? name;
		}
	}
}
