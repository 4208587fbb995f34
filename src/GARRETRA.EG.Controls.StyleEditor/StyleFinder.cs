using System;
using System.Collections.Generic;
using System.IO;

namespace GARRETRA.EG.Controls.StyleEditor
{
	/// <summary>
	/// Lists the known styles (built-in and the user's library) and finds the style an output refers to.
	/// </summary>
	public class StyleFinder
	{
		/// <summary>
		/// Where a style comes from.
		/// </summary>
		public enum eCategory
		{
			/// <summary>Shipped with the program.</summary>
			BuiltIn,
			/// <summary>The user's own style library.</summary>
			Library,
			/// <summary>Referenced by address.</summary>
			URL
		}

		private readonly List<StyleInfo> m_Styles = new List<StyleInfo>();

		/// <summary>
		/// Creates a finder over the user's style library; set BuiltInStylesPath for the built-in styles.
		/// </summary>
		public StyleFinder()
		{
			this.MyStylesPath = StyleLocations.MyStylesFolder;
		}

		/// <summary>
		/// A finder of the built-in styles and the user's, with its list built.
		/// </summary>
		internal static StyleFinder Create()
		{
			StyleFinder finder = new StyleFinder();
			finder.BuiltInStylesPath = StyleLocations.BuiltInStylesFolder;
			finder.BuildStyleList();
			return finder;
		}

		/// <summary>
		/// The folder of the built-in style sheets.
		/// </summary>
		public string BuiltInStylesPath { get; set; }

		/// <summary>
		/// The folder of the user's style library.
		/// </summary>
		internal string MyStylesPath { get; set; }

		/// <summary>
		/// The styles found by the last BuildStyleList.
		/// </summary>
		internal IList<StyleInfo> Styles
		{
			get { return this.m_Styles; }
		}

		/// <summary>
		/// Reads the style sheets (*.css) of the built-in folder and of the user's library.
		/// </summary>
		public void BuildStyleList()
		{
			this.m_Styles.Clear();
			foreach (string file in CssFiles(this.BuiltInStylesPath))
			{
				this.m_Styles.Add(new StyleInfo(Path.GetFileNameWithoutExtension(file), file, eCategory.BuiltIn));
			}
			foreach (string file in CssFiles(this.MyStylesPath))
			{
				this.m_Styles.Add(new MyStyleInfo(Path.GetFileNameWithoutExtension(file), file));
			}
		}

		/// <summary>
		/// The listed style of that name (the first, a built-in before the user's), or null.
		/// </summary>
		internal StyleInfo FindStyleByName(string name)
		{
			foreach (StyleInfo style in this.m_Styles)
			{
				if (style.Name == name)
				{
					return style;
				}
			}
			return null;
		}

		/// <summary>
		/// Finds the style of a style reference (file path, file URL or web address): a listed style
		/// when the reference names its file, otherwise a URL style; null for an empty reference.
		/// </summary>
		public StyleInfo FindStyleByUrl(string url)
		{
			if (string.IsNullOrWhiteSpace(url))
			{
				return null;
			}
			url = url.Trim();
			string path = ToLocalPath(url);
			if (path != null)
			{
				foreach (StyleInfo style in this.m_Styles)
				{
					if (string.Equals(Path.GetFullPath(style.Url), path, StringComparison.OrdinalIgnoreCase))
					{
						return style;
					}
				}
			}
			string name = Path.GetFileNameWithoutExtension(path ?? url.TrimEnd('/'));
			return new URLStyleInfo(string.IsNullOrEmpty(name) ? url : name, path ?? url);
		}

		private static string ToLocalPath(string url)
		{
			Uri uri;
			if (Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				return uri.IsFile ? Path.GetFullPath(uri.LocalPath) : null;
			}
			try
			{
				return Path.GetFullPath(url);
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static string[] CssFiles(string folder)
		{
			if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
			{
				return new string[0];
			}
			string[] files = Directory.GetFiles(folder, "*.css");
			Array.Sort(files, StringComparer.OrdinalIgnoreCase);
			return files;
		}
	}
}
