using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Xml;
using GARRETRA.Shared;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// An HTML document built from project items: results, notes, logs and code, in the order the user chose.
	/// The document is (re)built into a local HTML file from the items' current content.
	/// </summary>
	public class DocBuilderElement : Element, IFileElement
	{
		private static readonly Regex s_Body = new Regex(@"<body[^>]*>(.*)</body>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

		private readonly List<string> m_ItemIDs = new List<string>();
		private string m_Title = string.Empty;

		/// <summary>Creates the element (used when reading a project file).</summary>
		protected DocBuilderElement()
		{
		}

		/// <summary>Creates an empty document in the given container.</summary>
		public DocBuilderElement(string label, string container) : base(label, container)
		{
		}

		/// <summary>A document.</summary>
		public override ElementType Type
		{
			get { return ElementType.Document; }
		}

		/// <summary>The document builder image.</summary>
		protected override Images.IMAGEID IconID
		{
			get { return Images.IMAGEID.COMMAND_DOCUMENTBUILDER; }
		}

		/// <summary>The title at the top of the document (the label when empty).</summary>
		public string Title
		{
			get { return m_Title; }
			set { m_Title = value ?? string.Empty; }
		}

		/// <summary>The IDs of the items of the document, in document order.</summary>
		public List<string> ItemIDs
		{
			get { return m_ItemIDs; }
		}

		/// <summary>The HTML file the document is built into.</summary>
		public string LocalFilePath
		{
			get { return Path.Combine(SharedEnvironment.ApplicationTempFolder, "Document_" + ID + ".html"); }
		}

		/// <summary>The HTML file.</summary>
		public StringCollection AllLocalFilePaths
		{
			get
			{
				StringCollection paths = new StringCollection();
				paths.Add(LocalFilePath);
				return paths;
			}
		}

		/// <summary>True: the document is rebuilt from the project, it is not kept as a file of its own.</summary>
		public bool Embedded
		{
			get { return true; }
		}

		/// <summary>The items of the project a document can hold: results, notes, logs and code.</summary>
		public static IList<Element> GetCandidates(ProjectCollection project)
		{
			List<Element> candidates = new List<Element>();
			foreach (Element element in project.GetElementList())
			{
				if (element is ODSResult || element is Note || element is Log || element is Code)
				{
					candidates.Add(element);
				}
			}
			return candidates;
		}

		/// <summary>Writes the document to LocalFilePath: the title, then each item that is still in the project under its label.</summary>
		public void BuildDocument(ProjectCollection project)
		{
			if (project == null)
			{
				throw new ArgumentNullException("project");
			}
			string title = WebUtility.HtmlEncode(m_Title.Length > 0 ? m_Title : Label);
			StringBuilder html = new StringBuilder();
			html.AppendFormat("<html><head><meta charset=\"utf-8\"><title>{0}</title></head><body><h1>{0}</h1>", title).AppendLine();
			foreach (string id in m_ItemIDs)
			{
				Element item = project.GetElement(id);
				if (item != null)
				{
					html.AppendFormat("<h2>{0}</h2>", WebUtility.HtmlEncode(item.Label)).AppendLine();
					html.AppendLine(ItemHtml(item));
				}
			}
			html.AppendLine("</body></html>");
			Directory.CreateDirectory(Path.GetDirectoryName(LocalFilePath));
			File.WriteAllText(LocalFilePath, html.ToString(), Encoding.UTF8);
		}

		private static string ItemHtml(Element item)
		{
			ODSResult result = item as ODSResult;
			if (result != null)
			{
				string file = result.LocalFilePath;
				if (string.IsNullOrEmpty(file) || !File.Exists(file))
				{
					return "<p>(The result is not available.)</p>";
				}
				if (result.IsImage)
				{
					return string.Format("<img src=\"{0}\" alt=\"{1}\">", new Uri(file).AbsoluteUri, WebUtility.HtmlEncode(item.Label));
				}
				string content = File.ReadAllText(file);
				Match body = s_Body.Match(content);
				return body.Success ? body.Groups[1].Value : "<pre>" + WebUtility.HtmlEncode(content) + "</pre>";
			}
			string text = item is Note ? ((Note)item).Text : item is Log ? ((Log)item).Text : item is Code ? ((Code)item).Text : string.Empty;
			return "<pre>" + WebUtility.HtmlEncode(text) + "</pre>";
		}

		/// <summary>A copy of the element with the same settings (and ID), to roll back to.</summary>
		public object Clone()
		{
			DocBuilderElement copy = new DocBuilderElement();
			ElementState.Restore(copy, ElementState.Capture(this));
			return copy;
		}

		/// <summary>Takes back the settings of a copy made with Clone before the changes.</summary>
		public void Rollback(DocBuilderElement saved)
		{
			if (saved == null)
			{
				throw new ArgumentNullException("saved");
			}
			m_Title = saved.m_Title;
			m_ItemIDs.Clear();
			m_ItemIDs.AddRange(saved.m_ItemIDs);
		}

		/// <summary>Builds the document again from the current content of its items, then refreshes its views.</summary>
		public void OnReloadView(EventArgs e)
		{
			if (Project != null)
			{
				BuildDocument(Project);
			}
			OnUpdateView(e);
		}

		/// <summary>Writes the title and the items.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			writer.WriteAttributeString("Title", m_Title);
			foreach (string id in m_ItemIDs)
			{
				writer.WriteStartElement("Item");
				writer.WriteAttributeString("ID", id);
				writer.WriteEndElement();
			}
		}

		/// <summary>Reads what WriteXml wrote.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			m_Title = ReadAttribute(node, "Title", string.Empty);
			m_ItemIDs.Clear();
			foreach (XmlNode child in node.ChildNodes)
			{
				if (child.Name == "Item")
				{
					m_ItemIDs.Add(ReadAttribute(child, "ID", string.Empty));
				}
			}
		}
	}
}
