using System;

namespace GARRETRA.EG.Controls.StyleEditor
{
	/// <summary>
	/// A style of the user's own style library: a style sheet file on this computer.
	/// </summary>
	public class MyStyleInfo : StyleInfo
	{
		/// <summary>
		/// Creates the library style kept in the given file.
		/// </summary>
		public MyStyleInfo(string name, string path)
			: base(name, path, StyleFinder.eCategory.Library)
		{
		}

		/// <summary>
		/// The style sheet file.
		/// </summary>
		public string Path
		{
			get { return this.Url; }
		}
	}
}
