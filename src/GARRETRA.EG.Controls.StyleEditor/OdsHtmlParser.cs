using System;
using System.IO;
using System.Text.RegularExpressions;
using log4net;

namespace GARRETRA.EG.Controls.StyleEditor
{
	/// <summary>
	/// Reworks HTML results so that they stand alone: linked style sheets are copied into the page.
	/// </summary>
	public class OdsHtmlParser
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(OdsHtmlParser));

		private static readonly Regex LinkTag = new Regex(@"<link\b[^>]*>", RegexOptions.IgnoreCase);
		private static readonly Regex StyleSheetRel = new Regex(@"\brel\s*=\s*[""']?stylesheet\b", RegexOptions.IgnoreCase);
		private static readonly Regex Href = new Regex(@"\bhref\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);

		/// <summary>
		/// Replaces, in the given HTML file, each link to a style sheet that can be read from this computer
		/// (relative to the page, an absolute path or a file URL) by a style element holding the sheet.
		/// Links to web addresses and to missing files stay as they are.
		/// </summary>
		/// <returns>The number of style sheets embedded.</returns>
		public int EmbedStylesheet(string htmlFile)
		{
			if (htmlFile == null)
				throw new ArgumentNullException("htmlFile");

			string html = File.ReadAllText(htmlFile);
			string folder = Path.GetDirectoryName(Path.GetFullPath(htmlFile));
			int embedded = 0;
			string result = LinkTag.Replace(html, delegate(Match link)
			{
				if (!StyleSheetRel.IsMatch(link.Value))
					return link.Value;
				Match href = Href.Match(link.Value);
				if (!href.Success)
					return link.Value;
				string sheet = ResolveSheet(href.Groups[1].Success ? href.Groups[1].Value
					: href.Groups[2].Success ? href.Groups[2].Value : href.Groups[3].Value, folder);
				if (sheet == null)
					return link.Value;
				embedded++;
				return "<style type=\"text/css\">" + Environment.NewLine + File.ReadAllText(sheet)
					+ Environment.NewLine + "</style>";
			});
			if (embedded > 0)
			{
				File.WriteAllText(htmlFile, result);
			}
			return embedded;
		}

		private static string ResolveSheet(string reference, string folder)
		{
			reference = Uri.UnescapeDataString(reference.Trim());
			if (reference.Length == 0)
				return null;
			try
			{
				Uri uri;
				string path;
				if (Uri.TryCreate(reference, UriKind.Absolute, out uri) && !Path.IsPathRooted(reference))
				{
					if (!uri.IsFile)
						return null;
					path = uri.LocalPath;
				}
				else
				{
					path = Path.Combine(folder, reference);
				}
				return File.Exists(path) ? path : null;
			}
			catch (Exception ex)
			{
				_logger.Info(string.Format("EmbedStylesheet() - cannot read the style sheet {0}", reference), ex);
				return null;
			}
		}
	}
}
