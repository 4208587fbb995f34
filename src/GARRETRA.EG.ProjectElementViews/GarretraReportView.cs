using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using GARRETRA.EG.ProjectElements;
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
		private const int LinesPerPage = 50;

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
			get { return m_Document; }
		}

		/// <summary>
		/// Reads the report's results or file again.
		/// </summary>
		protected override void UpdateView()
		{
			StringBuilder document = new StringBuilder();
			foreach (KeyValuePair<string, string> section in ReadSections())
			{
				document.AppendLine(section.Key);
				document.AppendLine(new string('=', Math.Max(3, section.Key.Length)));
				document.AppendLine(section.Value.Trim());
				document.AppendLine();
			}
			m_Document = document.ToString().Replace("\r\n", "\n");
			ShowDocument();
		}

		private void ShowDocument()
		{
			m_Box.Text = m_LayoutMode == LayoutMode.Page ? Paginate(m_Document, Element.Label) : m_Document;
		}

		/// <summary>
		/// The document cut into pages, each headed with the title and its number.
		/// </summary>
		internal static string Paginate(string document, string title)
		{
			string[] lines = document.TrimEnd('\n').Split('\n');
			int pages = Math.Max(1, (lines.Length + LinesPerPage - 1) / LinesPerPage);
			StringBuilder text = new StringBuilder();
			for (int page = 0; page < pages; page++)
			{
				text.AppendFormat("{0} - Page {1} of {2}\n", title, page + 1, pages).Append(new string('-', 72)).Append('\n');
				for (int line = page * LinesPerPage; line < Math.Min(lines.Length, (page + 1) * LinesPerPage); line++)
				{
					text.Append(lines[line]).Append('\n');
				}
				text.Append('\n');
			}
			return text.ToString();
		}

		/// <summary>
		/// The titled parts of the report: its results, or the items of its file.
		/// </summary>
		private List<KeyValuePair<string, string>> ReadSections()
		{
			List<KeyValuePair<string, string>> sections = new List<KeyValuePair<string, string>>();
			ReportBuilderElement report = Element as ReportBuilderElement;
			if (report != null && report.Embedded)
			{
				foreach (ReportBuilderElement.ReportBuilderItem item in report.Items)
				{
					ODSResult result = item.ODSResult;
					if (result != null)
					{
						sections.Add(new KeyValuePair<string, string>(result.Label, FileText(result.IsCached ? result.LocalFilePath : null)));
					}
				}
				if (sections.Count == 0)
				{
					sections.Add(new KeyValuePair<string, string>(Element.Label, "The report has no results yet."));
				}
				return sections;
			}
			string path = ElementFilePath;
			XmlDocument file = new XmlDocument();
			try
			{
				if (path != null)
				{
					file.Load(path);
				}
			}
			catch (XmlException)
			{
				file = null;
			}
			XmlNodeList items = file == null || file.DocumentElement == null ? null : file.DocumentElement.SelectNodes("Item[@File]");
			if (items != null && items.Count > 0)
			{
				foreach (XmlElement item in items)
				{
					sections.Add(new KeyValuePair<string, string>(item.GetAttribute("Label"), FileText(item.GetAttribute("File"))));
				}
			}
			else
			{
				sections.Add(new KeyValuePair<string, string>(Element.Label, FileText(path)));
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
			if (content.StartsWith(@"{\rtf", StringComparison.Ordinal))
			{
				using (RichTextBox rtf = new RichTextBox())
				{
					rtf.Rtf = content;
					return rtf.Text;
				}
			}
			return BrowserView.HtmlToText(content);
		}
	}
}
