using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using GARRETRA.EG.Controls.StyleEditor;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.Report.Viewer;

namespace GARRETRA.EG.ProjectElementViews
{
	/// <summary>
	/// Shows a report: the results it is made of (a report of the project), or the items of a report
	/// file, one after the other. The Normal layout shows them as one continuous document; the Page
	/// layout cuts it into numbered pages as they print.
	/// </summary>
	public class GarretraReportView : TextElementView
	{
		/// <summary>
		/// Page layout lines per page, counted after the document is split at page breaks.
		/// </summary>
		private const int LinesPerPage = 50;
		/// <summary>
		/// Marks in m_Document where an item starts a new page. ContentText strips it; Paginate
		/// splits on it.
		/// </summary>
		private const char PageBreak = '\f';

		private readonly RichTextBox m_Box;
		private ToolStripMenuItem m_PageView;
		private LayoutMode m_LayoutMode = LayoutMode.Normal;
		private string m_Document = string.Empty;

		/// <summary>
		/// Raised when the layout changes between Normal and Page.
		/// </summary>
		public event EventHandler PageViewChanged;

		/// <summary>
		/// Creates the view of a report, report snapshot or report file.
		/// </summary>
		public GarretraReportView(Element element)
			: base(element)
		{
			m_Box = new RichTextBox();
			m_Box.Dock = DockStyle.Fill;
			m_Box.ReadOnly = true;
			m_Box.WordWrap = false;
			m_Box.HideSelection = false;
			m_Box.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9f);
			m_Box.ContextMenuStrip = CreateContextMenu();
			Controls.Add(m_Box);
			LoadView();
		}

		/// <summary>
		/// The layout the report is shown in.
		/// </summary>
		public LayoutMode LayoutMode
		{
			get { return m_LayoutMode; }
		}

		/// <summary>
		/// Shows the report in the given layout.
		/// </summary>
		public void ChangeReportView(LayoutMode layoutMode)
		{
			// An unchanged layout neither redraws nor raises PageViewChanged.
			if (m_LayoutMode == layoutMode)
			{
				return;
			}
			m_LayoutMode = layoutMode;
			ShowDocument();
			if (PageViewChanged != null)
			{
				PageViewChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// True when the report's content can be changed with the advanced report tools: a report of
		/// the project that is neither a snapshot nor a web report file.
		/// </summary>
		public bool CanDoAdvancedReporting()
		{
			ReportBuilderElement report = Element as ReportBuilderElement;
			return report != null && !report.IsSnapshot && !report.IsWRSFile;
		}

		#region Report editing

		/// <summary>
		/// Edit Report Contents: the report's items, to remove and reorder (and results of the project to add).
		/// </summary>
		public void EditReportContents()
		{
			using (ReportContentsDialog dialog = new ReportContentsDialog(Report))
			{
				if (dialog.ShowDialog(DialogOwner) == DialogResult.OK)
				{
					Report.OnUpdateView(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Insert Text: the text the user types goes at the end of the report.
		/// </summary>
		public void InsertText()
		{
			string text = PromptForText("Insert Text", "Text:", string.Empty);
			if (!string.IsNullOrEmpty(text))
			{
				Report.AddText(text);
				Report.OnUpdateView(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Insert Image: the image file the user chooses goes at the end of the report.
		/// </summary>
		public void InsertImage()
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Title = "Insert Image";
				dialog.Filter = "Images (*.png;*.jpg;*.gif;*.bmp)|*.png;*.jpg;*.jpeg;*.gif;*.bmp|All files (*.*)|*.*";
				if (dialog.ShowDialog(DialogOwner) == DialogResult.OK)
				{
					Report.AddImage(dialog.FileName);
					Report.OnUpdateView(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Remove All Page Breaks: the items no longer start on new pages.
		/// </summary>
		public void RemoveAllPageBreaks()
		{
			Report.RemoveAllPageBreaks();
			Report.OnUpdateView(EventArgs.Empty);
		}

		/// <summary>
		/// Apply Report Style to All Items: the style the user chooses becomes the report's and every item's.
		/// </summary>
		public void ApplyReportStyleToAllItems()
		{
			StyleInfo style = Report.Style;
			using (StyleManagerDialog dialog = new StyleManagerDialog("Apply Report Style to All Items", style == null ? null : style.Name, "OK"))
			{
				if (dialog.ShowDialog(DialogOwner) == DialogResult.OK && dialog.SelectedStyle != null)
				{
					Report.ApplyStyleToAllItems(dialog.SelectedStyle);
					Report.OnUpdateView(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Header &amp; Footer: the texts at the top and the bottom of each page (Page View shows them).
		/// </summary>
		public void EditHeaderAndFooter()
		{
			string header = PromptForText("Header & Footer", "Header (top of each page):", Report.Header);
			// A null header skips the footer prompt. Header and footer change together, and only
			// when both prompts return non-null.
			string footer = header == null ? null : PromptForText("Header & Footer", "Footer (bottom of each page):", Report.Footer);
			if (footer != null)
			{
				Report.Header = header;
				Report.Footer = footer;
				Report.OnUpdateView(EventArgs.Empty);
			}
		}

		/// <summary>
		/// The cast throws unless the element is a ReportBuilderElement, so the editing commands
		/// only work for reports of that kind.
		/// </summary>
		private ReportBuilderElement Report
		{
			get { return (ReportBuilderElement)Element; }
		}

		#endregion

		/// <summary>
		/// Adds Page View, which switches the layout.
		/// </summary>
		protected override void AddContextCommands(ToolStripItemCollection items)
		{
			m_PageView = new ToolStripMenuItem("Pa&ge View", null, delegate { ChangeReportView(m_LayoutMode == LayoutMode.Page ? LayoutMode.Normal : LayoutMode.Page); });
			items.Add(m_PageView);
		}

		/// <summary>
		/// Checks Page View in the Page layout.
		/// </summary>
		protected override void UpdateContextCommands()
		{
			m_PageView.Checked = m_LayoutMode == LayoutMode.Page;
		}

		/// <summary>
		/// The text box the edit commands work on.
		/// </summary>
		protected override RichTextBox ActiveBox
		{
			get { return m_Box; }
		}

		/// <summary>
		/// The report as it prints (one continuous document; the pages come from the printer).
		/// </summary>
		protected override string ContentText
		{
			// Without the break marks, the Normal layout is one continuous document.
			get { return m_Document.Replace(PageBreak.ToString(), string.Empty); }
		}

		/// <summary>
		/// Reads the report's results or file again.
		/// </summary>
		protected override void UpdateView()
		{
			StringBuilder document = new StringBuilder();
			foreach (Tuple<string, string, bool> section in ReadSections())
			{
				// Only adds a break once something has been written, so an item marked PageBreak
				// at the very start cannot produce an empty first page.
				if (section.Item3 && document.Length > 0)
				{
					document.Append(PageBreak);
				}
				if (section.Item1.Length > 0)
				{
					document.AppendLine(section.Item1);
					// The underline is at least three characters: "Ab" gets "===", and "Summary"
					// gets seven.
					document.AppendLine(new string('=', Math.Max(3, section.Item1.Length)));
				}
				document.AppendLine(section.Item2.Trim());
				document.AppendLine();
			}
			// Uses "\n" only, because Paginate splits and joins lines on '\n'.
			m_Document = document.ToString().Replace("\r\n", "\n");
			ShowDocument();
		}

		private void ShowDocument()
		{
			// Report files are not ReportBuilderElements, so their pages carry no header or
			// footer.
			ReportBuilderElement report = Element as ReportBuilderElement;
			m_Box.Text = m_LayoutMode == LayoutMode.Page
				? Paginate(m_Document, Element.Label, report == null ? null : report.Header, report == null ? null : report.Footer)
				: ContentText;
		}

		/// <summary>
		/// The document cut into pages (at its page breaks, and when a page is full), each headed with the title,
		/// its number and the header, and ended with the footer.
		/// </summary>
		internal static string Paginate(string document, string title, string header = null, string footer = null)
		{
			List<string[]> pages = new List<string[]>();
			foreach (string part in document.Split(PageBreak))
			{
				// Trailing newlines are dropped so the blank line after the last section adds no
				// line. For example, a part of 120 lines gives pages of 50, 50 and 20, and an
				// empty part still gives one page.
				string[] lines = part.TrimEnd('\n').Split('\n');
				for (int first = 0; first == 0 || first < lines.Length; first += LinesPerPage)
				{
					pages.Add(lines.Skip(first).Take(LinesPerPage).ToArray());
				}
			}
			StringBuilder text = new StringBuilder();
			for (int page = 0; page < pages.Count; page++)
			{
				// All pages are collected first so each heading can show the total, for example
				// "Page 2 of 3", counted across all parts.
				text.AppendFormat("{0} - Page {1} of {2}\n", title, page + 1, pages.Count);
				if (!string.IsNullOrEmpty(header))
				{
					text.Append(header).Append('\n');
				}
				text.Append(new string('-', 72)).Append('\n');
				foreach (string line in pages[page])
				{
					text.Append(line).Append('\n');
				}
				if (!string.IsNullOrEmpty(footer))
				{
					// The closing rule appears only with a footer.
					text.Append(new string('-', 72)).Append('\n').Append(footer).Append('\n');
				}
				text.Append('\n');
			}
			return text.ToString();
		}

		/// <summary>
		/// The titled parts of the report: its results, or the items of its file.
		/// </summary>
		private List<Tuple<string, string, bool>> ReadSections()
		{
			List<Tuple<string, string, bool>> sections = new List<Tuple<string, string, bool>>();
			ReportBuilderElement report = Element as ReportBuilderElement;
			// An embedded report is read from its items. Anything else is read as a report file
			// from the element's path.
			if (report != null && report.Embedded)
			{
				foreach (ReportBuilderElement.ReportBuilderItem item in report.Items)
				{
					ODSResult result = item.ODSResult;
					// Text items get no title. Other items use their own text, followed by their
					// style name when they have one.
					string title = item.Text != null ? string.Empty : item.ToString();
					if (item.Style != null && item.Text == null)
					{
						title += string.Format(" [{0}]", item.Style.Name);
					}
					// Items whose result ID names no result are skipped. Items with an empty ID,
					// such as text or images, are kept.
					if (result != null || item.ResultID.Length == 0)
					{
						// Source order: the item's text, then its snapshot, then its image when it
						// has no result, then the cached copy of the result. An uncached result
						// passes null and shows the not-available message.
						sections.Add(Tuple.Create(title.Trim(), item.Text ?? FileText(item.SnapshotPath ?? (result == null ? item.ImagePath : result.IsCached ? result.LocalFilePath : null)), item.PageBreak));
					}
				}
				// Keeps the view from being empty.
				if (sections.Count == 0)
				{
					sections.Add(Tuple.Create(Element.Label, "The report has no results yet.", false));
				}
				return sections;
			}
			string path = ElementFilePath;
			XmlDocument file = new XmlDocument();
			try
			{
				// With no path the document stays empty, so the file branch falls through to
				// FileText(null).
				if (path != null)
				{
					file.Load(path);
				}
			}
			catch (XmlException)
			{
				// The path is kept, so a file that is not XML is still shown as plain content.
				file = null;
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				// Moved, deleted or locked since: not available.
				file = null;
				// Clearing the path makes FileText report the file as not available instead of
				// reading it again.
				path = null;
			}
			// Only Item children that name a file or carry text count. Text wins when both are
			// present.
			XmlNodeList items = file == null || file.DocumentElement == null ? null : file.DocumentElement.SelectNodes("Item[@File or @Text]");
			if (items != null && items.Count > 0)
			{
				foreach (XmlElement item in items)
				{
					// A page break applies only for the exact value "true".
					sections.Add(Tuple.Create(item.GetAttribute("Label"), item.HasAttribute("Text") ? item.GetAttribute("Text") : FileText(item.GetAttribute("File")), item.GetAttribute("PageBreak") == "true"));
				}
			}
			else
			{
				sections.Add(Tuple.Create(Element.Label, FileText(path), false));
			}
			return sections;
		}

		/// <summary>
		/// The readable text of a result file: text, HTML without its tags, RTF without its codes,
		/// or the name of a file that is not text.
		/// </summary>
		internal static string FileText(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				return "(This result is not available on this computer.)";
			}
			if (OfficeDocView.IsBinary(path))
			{
				return string.Format("[{0}]", Path.GetFileName(path));
			}
			string content = File.ReadAllText(path);
			// RTF is recognised by its opening control word and converted to plain text through a
			// temporary RichTextBox, which the using block disposes.
			if (content.StartsWith(@"{\rtf", StringComparison.Ordinal))
			{
				using (RichTextBox rtf = new RichTextBox())
				{
					rtf.Rtf = content;
					return rtf.Text;
				}
			}
			// Everything that is neither RTF nor binary goes through HtmlToText, plain text
			// included.
			return BrowserView.HtmlToText(content);
		}
	}
}
