using System;

namespace GARRETRA.EG.Controls.StyleEditor
{
	/// <summary>
	/// A style referenced by address: a web address or a file outside the style folders.
	/// </summary>
	public class URLStyleInfo : StyleInfo
	{
		/// <summary>
		/// Creates the style referenced by the given address.
		/// </summary>
		public URLStyleInfo(string name, string path)
			: base(name, path, StyleFinder.eCategory.URL)
		{
		}

		/// <summary>
		/// The address (or file path) of the style sheet.
		/// </summary>
		public string Path
		{
			get { return this.Url; }
		}
	}
}
