using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.ProjectElements;
using log4net;

namespace GARRETRA.EG.ProjectElementViews
{
	/// <summary>
	/// Shows an HTML or PDF result or file in the web browser control, or the preview of a data set
	/// as an HTML table. Where the browser control cannot load (under Mono), it shows the text of
	/// the page (or data) instead, and for a file that is not text, what the file is.
	/// </summary>
	public class BrowserView : ElementView
	{
		private const int PreviewRows = 100;
		private static readonly ILog _logger = LogManager.GetLogger(typeof(BrowserView));
		private static readonly Regex s_Hidden = new Regex(@"<(script|style|head)\b.*?</\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static readonly Regex s_LineBreak = new Regex(@"<(br|/p|/div|/tr|/h\d|/li|/table|/caption|/pre)\b[^>]*>", RegexOptions.IgnoreCase);
		private static readonly Regex s_Cell = new Regex(@"</t[dh]\s*>", RegexOptions.IgnoreCase);
		private static readonly Regex s_Tag = new Regex(@"<[^>]*>");

		private readonly WebBrowser m_Browser;
		private readonly TextBox m_TextBox;
		private string m_Text = string.Empty;

		/// <summary>
		/// Creates the view of an HTML or PDF result or file, or the preview of a data set.
		/// </summary>
		public BrowserView(Element element)
			: base(element)
		{
			if (Type.GetType("Mono.Runtime") == null)
			{
				try
				{
					m_Browser = new WebBrowser();
					m_Browser.Dock = DockStyle.Fill;
					m_Browser.IsWebBrowserContextMenuEnabled = false;
					m_Browser.ContextMenuStrip = CreateContextMenu();
					Controls.Add(m_Browser);
				}
				catch (Exception ex)
				{
					_logger.Warn("BrowserView() - the web browser control cannot load; showing text.", ex);
					m_Browser = null;
				}
			}
			if (m_Browser == null)
			{
				m_TextBox = new TextBox();
				m_TextBox.Multiline = true;
				m_TextBox.ReadOnly = true;
				m_TextBox.WordWrap = false;
				m_TextBox.ScrollBars = ScrollBars.Both;
				m_TextBox.BackColor = SystemColors.Window;
				m_TextBox.Font = new Font(FontFamily.GenericMonospace, 9f);
				m_TextBox.Dock = DockStyle.Fill;
				m_TextBox.ContextMenuStrip = CreateContextMenu();
				Controls.Add(m_TextBox);
			}
			LoadView();
		}

		/// <summary>
		/// True when the page is shown by the web browser control (false: as text).
		/// </summary>
		internal bool UsesBrowser
		{
			get { return m_Browser != null; }
		}

		/// <summary>
		/// The text of the page (what is printed, and shown when there is no browser).
		/// </summary>
		protected override string ContentText
		{
			get { return m_Text; }
		}

		/// <summary>
		/// Loads the page, file or data again.
		/// </summary>
		protected override void UpdateView()
		{
			DataSourceManager data = DataOf(Element);
			if (data != null)
			{
				try
				{
					DataTable table = data.GetData(PreviewRows);
					m_Text = TableText(table);
					if (m_Browser != null)
					{
						m_Browser.DocumentText = TableHtml(table, Element.Label);
					}
				}
				catch (DataModelException ex)
				{
					m_Text = ex.Message;
				}
			}
			else
			{
				string path = ElementFilePath;
				if (path == null)
				{
					m_Text = string.Format("The file of '{0}' cannot be found.", Element.Label);
				}
				else if (OfficeDocView.IsBinary(path))
				{
					m_Text = string.Format("{0}\r\n\r\nFile: {1}\r\n\r\nThis file can only be shown by its own program: use Send To > Default Viewer.", Element.Label, path);
				}
				else
				{
					m_Text = HtmlToText(File.ReadAllText(path));
				}
				if (m_Browser != null && path != null)
				{
					m_Browser.Navigate(new Uri(path));
				}
			}
			if (m_TextBox != null)
			{
				m_TextBox.Text = m_Text.Replace("\r\n", "\n").Replace("\n", "\r\n");
			}
		}

		private static DataSourceManager DataOf(Element element)
		{
			Data data = element as Data;
			ShortCutToData shortcut = element as ShortCutToData;
			if (shortcut != null)
			{
				data = shortcut.ReferenceElement as Data;
				if (data == null)
				{
					throw new ViewException(string.Format("The data of '{0}' is no longer in the project.", element.Label));
				}
			}
			return data == null ? null : (DataSourceManager)data.DataModel;
		}

		/// <summary>
		/// The readable text of an HTML page: no tags, scripts or styles; rows and paragraphs on
		/// their own lines, table cells separated by tabs.
		/// </summary>
		internal static string HtmlToText(string html)
		{
			if (!s_Tag.IsMatch(html))
			{
				return html;
			}
			string text = s_Hidden.Replace(html, string.Empty);
			// Line ends are spaces, except inside <pre>, where they stay line breaks.
			text = Regex.Replace(text, @"<pre\b.*?</pre\s*>|\s*\n\s*", m => m.Value[0] == '<' ? m.Value.Replace("\r", string.Empty).Replace("\n", "<br>") : " ",
				RegexOptions.IgnoreCase | RegexOptions.Singleline);
			text = s_LineBreak.Replace(text, "\r\n");
			text = s_Cell.Replace(text, "\t");
			text = WebUtility.HtmlDecode(s_Tag.Replace(text, string.Empty));
			text = Regex.Replace(text, @"[ \t]*\r\n[ \t]*", "\r\n");
			return Regex.Replace(text, @"(\r\n){3,}", "\r\n\r\n").Trim();
		}

		private static string TableText(DataTable table)
		{
			StringBuilder text = new StringBuilder();
			foreach (DataColumn column in table.Columns)
			{
				text.Append(column.Ordinal > 0 ? "\t" : string.Empty).Append(column.ColumnName);
			}
			foreach (DataRow row in table.Rows)
			{
				text.Append("\r\n").Append(string.Join("\t", Array.ConvertAll(row.ItemArray, Convert.ToString)));
			}
			return text.ToString();
		}

		/// <summary>
		/// The data as an HTML table, titled with the data's label.
		/// </summary>
		internal static string TableHtml(DataTable table, string title)
		{
			StringBuilder html = new StringBuilder("<html><body><table border=\"1\" cellspacing=\"0\" cellpadding=\"3\"><caption>");
			html.Append(WebUtility.HtmlEncode(title)).Append("</caption><tr>");
			foreach (DataColumn column in table.Columns)
			{
				html.Append("<th>").Append(WebUtility.HtmlEncode(column.ColumnName)).Append("</th>");
			}
			html.Append("</tr>");
			foreach (DataRow row in table.Rows)
			{
				html.Append("<tr>");
				foreach (object value in row.ItemArray)
				{
					html.Append("<td>").Append(WebUtility.HtmlEncode(Convert.ToString(value))).Append("</td>");
				}
				html.Append("</tr>");
			}
			return html.Append("</table></body></html>").ToString();
		}
	}
}
