using System;

namespace GARRETRA.EG.Controls.StyleEditor
{
	/// <summary>
	/// A style sheet results can be formatted with: its name, the reference (path or URL)
	/// that outputs record, and where it comes from.
	/// </summary>
	public class StyleInfo
	{
		/// <summary>
		/// Creates a style of the given category.
		/// </summary>
		public StyleInfo(string name, string url, StyleFinder.eCategory category)
		{
			this.Name = name;
			this.Url = url;
			this.Category = category;
		}

		/// <summary>
		/// The style's name.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// The reference of the style sheet: a file path or a web address.
		/// </summary>
		public string Url { get; private set; }

		/// <summary>
		/// Where the style comes from.
		/// </summary>
		public StyleFinder.eCategory Category { get; private set; }

		/// <summary>
		/// The style's name.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}
	}
}
