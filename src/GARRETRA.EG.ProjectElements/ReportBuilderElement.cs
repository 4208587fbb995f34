using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using GARRETRA.EG.Controls.StyleEditor;
using GARRETRA.EG.Options;
using GARRETRA.EG.ProjectElements.Services;
using GARRETRA.Shared;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A report composed of results of the project, in order, with a style. A snapshot keeps the results as they
	/// were; a report follows them. Flush writes the report definition (.srx) that publishing sends and Export copies.
	/// </summary>
	public class ReportBuilderElement : Element, IFileElement, IExportable
	{
		/// <summary>
		/// The report's items in display and output order. Each item keeps this report so it can
		/// look its result up in the project.
		/// </summary>
		private readonly List<ReportBuilderItem> m_Items = new List<ReportBuilderItem>();
		/// <summary>
		/// Empty for a report built in this program. A path means a report opened from a file, and
		/// that one value decides IsWRSFile, Embedded and LocalFilePath.
		/// </summary>
		private string m_FilePath = string.Empty;

		/// <summary>One result of the report.</summary>
		public class ReportBuilderItem
		{
			private readonly ReportBuilderElement m_Report;

			internal ReportBuilderItem(ReportBuilderElement report, string resultID)
			{
				m_Report = report;
				ResultID = resultID;
				// A new item starts on a new page. ReadXml also takes a missing PageBreak as true.
				PageBreak = true;
			}

			/// <summary>The ID of the result; empty for a text or an image.</summary>
			public string ResultID { get; private set; }

			/// <summary>The text of a text item; null for a result or an image.</summary>
			public string Text { get; internal set; }

			/// <summary>The file of an image item; null for a result or a text.</summary>
			public string ImagePath { get; internal set; }

			/// <summary>The copy of the result's file a snapshot keeps (the result as it was when added); null otherwise.</summary>
			public string SnapshotPath { get; internal set; }

			/// <summary>The style reference of the item; empty for the report's style.</summary>
			public string StyleReference { get; set; }

			/// <summary>True when the item starts on a new page.</summary>
			public bool PageBreak { get; set; }

			/// <summary>The style of the item, found among the known styles; null when it has none.</summary>
			public StyleInfo Style
			{
				get { return FindStyle(StyleReference); }
			}

			/// <summary>The title of the item: the result's label, the image's file name, or the first line of the text.</summary>
			public override string ToString()
			{
				if (Text != null)
				{
					// Only the first line is shown. Trim drops the '\r' a CRLF text leaves, and an
					// empty text gives "Text: ".
					return "Text: " + Text.Split('\n')[0].Trim();
				}
				if (ImagePath != null)
				{
					return Path.GetFileName(ImagePath);
				}
				// Falls back to the ID once the result has left the project, so the title never
				// becomes null.
				return ODSResult == null ? ResultID : ODSResult.Label;
			}

			/// <summary>The result; null when it is no longer in the project.</summary>
			public ODSResult ODSResult
			{
				// Looked up on every access, so an item follows a result that is removed or
				// replaced.
				get { return m_Report.Project == null ? null : m_Report.Project.GetElement(ResultID) as ODSResult; }
			}
		}

		/// <summary>Creates the element (used when reading a project file).</summary>
		protected ReportBuilderElement()
		{
		}

		/// <summary>Creates an empty report (or snapshot) in the given container.</summary>
		public ReportBuilderElement(string label, string container, bool isSnapshot) : base(label, container)
		{
			IsSnapshot = isSnapshot;
			StyleInfo style = StyleFinder.Create().FindStyleByName(EGOptions.Instance.HtmlStyleName);
			// The new report takes the style named in the options, or the default style (empty)
			// when that name is not found.
			StyleReference = style == null ? string.Empty : style.Url;
		}

		/// <summary>Creates the element for a web report studio report file (an XML report of this computer or of a server).</summary>
		public ReportBuilderElement(DNADecoder decoder, string container) : base(decoder == null ? string.Empty : decoder.Name, container)
		{
			// When no local path is known, the element is treated as embedded, like a report built
			// here.
			m_FilePath = DecoderFactory.GetLocalPath(decoder) ?? string.Empty;
		}

		/// <summary>A report.</summary>
		public override ElementType Type
		{
			get { return ElementType.ReportBuilderElement; }
		}

		/// <summary>The report or snapshot image.</summary>
		protected override Images.IMAGEID IconID
		{
			get { return IsSnapshot ? Images.IMAGEID.ReportSnapshot : Images.IMAGEID.Report; }
		}

		/// <summary>True for a snapshot (the results as they were when it was made).</summary>
		public bool IsSnapshot { get; private set; }

		/// <summary>True when the report is a web report studio file, which this program shows but does not edit.</summary>
		public bool IsWRSFile
		{
			get { return m_FilePath.Length > 0; }
		}

		/// <summary>The results of the report, in order.</summary>
		public IList<ReportBuilderItem> Items
		{
			get { return m_Items; }
		}

		/// <summary>The style reference (URL or path) of the report; empty for the default style.</summary>
		public string StyleReference { get; set; }

		/// <summary>The style of the report, found among the known styles; null when it has none or it is unknown.</summary>
		public StyleInfo Style
		{
			get { return FindStyle(StyleReference); }
		}

		/// <summary>The text printed at the top of each page.</summary>
		public string Header { get; set; }

		/// <summary>The text printed at the bottom of each page.</summary>
		public string Footer { get; set; }

		private static StyleInfo FindStyle(string reference)
		{
			// An empty reference means the default style, so there is no search.
			return string.IsNullOrEmpty(reference) ? null : StyleFinder.Create().FindStyleByUrl(reference);
		}

		/// <summary>The small icons of the results, by result ID.</summary>
		public Hashtable IconHashtable
		{
			get
			{
				Hashtable icons = new Hashtable();
				foreach (ReportBuilderItem item in m_Items)
				{
					ODSResult result = item.ODSResult;
					if (result != null)
					{
						// Only items whose result is found get an icon. Items that share a result
						// write the same key.
						icons[item.ResultID] = result.IconSmall;
					}
				}
				return icons;
			}
		}

		/// <summary>The report file: the one it was opened from, or the definition Flush writes.</summary>
		public string LocalFilePath
		{
			// The ID keeps each report's definition file apart in the shared temp folder. Each
			// Flush overwrites it.
			get { return m_FilePath.Length > 0 ? m_FilePath : Path.Combine(SharedEnvironment.ApplicationTempFolder, "Report_" + ID + ".srx"); }
		}

		/// <summary>The report file.</summary>
		public StringCollection AllLocalFilePaths
		{
			get { return new StringCollection { LocalFilePath }; }
		}

		/// <summary>True: the report is kept in the project (unless it was opened from a file).</summary>
		public bool Embedded
		{
			get { return m_FilePath.Length == 0; }
		}

		/// <summary>A report file.</summary>
		public string DefaultExtension => "srx";

		/// <summary>The label with the extension.</summary>
		public string DefaultFileName => Label + "." + DefaultExtension;

		/// <summary>Writes the report definition (or copies the report file it was opened from) to the path.</summary>
		public void Export(SaveAsPath path)
		{
			if (path == null || path.fileInfo == null)
			{
				throw new ArgumentNullException("path");
			}
			// Flush first so the copy is current. A report opened from a file is not rewritten, so
			// its own file is copied.
			Flush();
			File.Copy(LocalFilePath, path.fileInfo.FullName, true);
		}

		/// <summary>Adds a result at the end of the report.</summary>
		public void AddItem(ODSResult result)
		{
			if (result == null)
			{
				throw new ArgumentNullException("result");
			}
			ReportBuilderItem item = new ReportBuilderItem(this, result.ID);
			// Only a cached result has a file to copy. Otherwise the snapshot item keeps no copy
			// and follows the live result like a report item.
			if (IsSnapshot && result.IsCached)
			{
				// The copy keeps the result's extension so its file type is unchanged.
				item.SnapshotPath = NewSnapshotPath(Path.GetExtension(result.LocalFilePath));
				File.Copy(result.LocalFilePath, item.SnapshotPath, true);
			}
			m_Items.Add(item);
		}

		private static string NewSnapshotPath(string extension)
		{
			// A new GUID, written as 32 hex digits without dashes, keeps copies of the same result
			// from overwriting each other.
			return Path.Combine(SharedEnvironment.ApplicationTempFolder, "Snapshot_" + Guid.NewGuid().ToString("N") + extension);
		}

		/// <summary>Adds a text at the end of the report.</summary>
		public void AddText(string text)
		{
			// Null becomes empty so the item still counts as a text item, because that test is
			// Text != null.
			m_Items.Add(new ReportBuilderItem(this, string.Empty) { Text = text ?? string.Empty });
		}

		/// <summary>Adds the picture of an image file at the end of the report.</summary>
		public void AddImage(string path)
		{
			m_Items.Add(new ReportBuilderItem(this, string.Empty) { ImagePath = path });
		}

		/// <summary>Lets every item follow the one before on the same page.</summary>
		public void RemoveAllPageBreaks()
		{
			foreach (ReportBuilderItem item in m_Items)
			{
				item.PageBreak = false;
			}
		}

		/// <summary>Makes the style the report's and every item's.</summary>
		public void ApplyStyleToAllItems(StyleInfo style)
		{
			StyleReference = style == null ? string.Empty : style.Url;
			foreach (ReportBuilderItem item in m_Items)
			{
				// Items get the reference itself, so a later change to the report's style does not
				// reach them unless this is called again.
				item.StyleReference = StyleReference;
			}
		}

		/// <summary>Writes the report definition (title, style, header, footer, and each item: a result's or an image's file, or a text) to LocalFilePath; a report opened from a file is left as it is.</summary>
		public void Flush()
		{
			if (!Embedded)
			{
				return;
			}
			// The temp folder may not exist yet.
			Directory.CreateDirectory(Path.GetDirectoryName(LocalFilePath));
			using (XmlWriter writer = XmlWriter.Create(LocalFilePath, new XmlWriterSettings { Indent = true }))
			{
				writer.WriteStartElement("Report");
				writer.WriteAttributeString("Title", Label);
				writer.WriteAttributeString("Style", StyleReference ?? string.Empty);
				writer.WriteAttributeString("Header", Header ?? string.Empty);
				writer.WriteAttributeString("Footer", Footer ?? string.Empty);
				foreach (ReportBuilderItem item in m_Items)
				{
					ODSResult result = item.ODSResult;
					// Items whose result has left the project are left out of the definition. Text
					// and image items, which have an empty ID, are kept.
					if (result != null || item.ResultID.Length == 0)
					{
						// A live result is flushed so the file the definition names is current. A
						// snapshot's copy must stay as it was.
						if (result != null && item.SnapshotPath == null)
						{
							result.Flush();
						}
						writer.WriteStartElement("Item");
						// A text item carries no label because its words go in Text.
						writer.WriteAttributeString("Label", item.Text != null ? string.Empty : item.ToString());
						if (item.Text != null)
						{
							writer.WriteAttributeString("Text", item.Text);
						}
						else
						{
							// A snapshot's copy wins over the live result's file. An image item
							// has neither, so its own path is used.
							writer.WriteAttributeString("File", item.SnapshotPath ?? (result != null ? result.LocalFilePath : item.ImagePath));
						}
						WriteItemLayout(writer, item);
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>Writes the kind, style, file and results.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			// All attributes come before the Item elements, because XmlWriter cannot add
			// attributes after child content.
			writer.WriteAttributeString("Snapshot", IsSnapshot ? "true" : "false");
			writer.WriteAttributeString("Style", StyleReference ?? string.Empty);
			writer.WriteAttributeString("File", m_FilePath);
			writer.WriteAttributeString("Header", Header ?? string.Empty);
			writer.WriteAttributeString("Footer", Footer ?? string.Empty);
			foreach (ReportBuilderItem item in m_Items)
			{
				writer.WriteStartElement("Item");
				writer.WriteAttributeString("ID", item.ResultID);
				if (item.Text != null)
				{
					writer.WriteAttributeString("Text", item.Text);
				}
				if (item.ImagePath != null)
				{
					writer.WriteAttributeString("Image", item.ImagePath);
				}
				WriteItemLayout(writer, item);
				// A copy that is gone from disk is not written. After reading, that item follows
				// the live result.
				if (item.SnapshotPath != null && File.Exists(item.SnapshotPath))
				{
					// The project keeps the snapshot's copy, as it keeps a result.
					writer.WriteAttributeString("Snapshot", Path.GetExtension(item.SnapshotPath));
					// The copy's bytes go into the project itself, so the snapshot survives
					// without the temp file.
					writer.WriteElementString("Content", Convert.ToBase64String(File.ReadAllBytes(item.SnapshotPath)));
				}
				writer.WriteEndElement();
			}
		}

		private static void WriteItemLayout(XmlWriter writer, ReportBuilderItem item)
		{
			writer.WriteAttributeString("Style", item.StyleReference ?? string.Empty);
			writer.WriteAttributeString("PageBreak", item.PageBreak ? "true" : "false");
		}

		/// <summary>Reads what WriteXml wrote.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			// Missing attributes read as a report (not a snapshot) with the default style and no
			// file.
			IsSnapshot = ReadAttribute(node, "Snapshot", "false") == "true";
			StyleReference = ReadAttribute(node, "Style", string.Empty);
			m_FilePath = ReadAttribute(node, "File", string.Empty);
			Header = ReadAttribute(node, "Header", string.Empty);
			Footer = ReadAttribute(node, "Footer", string.Empty);
			// Cleared so that reading into the same element twice does not add the items again.
			m_Items.Clear();
			foreach (XmlNode child in node.ChildNodes)
			{
				// Child nodes other than Item are skipped.
				if (child.Name == "Item")
				{
					ReportBuilderItem item = new ReportBuilderItem(this, ReadAttribute(child, "ID", string.Empty))
					{
						Text = ReadAttribute(child, "Text", null),
						ImagePath = ReadAttribute(child, "Image", null),
						StyleReference = ReadAttribute(child, "Style", string.Empty),
						PageBreak = ReadAttribute(child, "PageBreak", "true") == "true"
					};
					string content = ReadChildText(child, "Content", null);
					if (content != null)
					{
						// Every read writes a new temp file with a new name. The extension comes
						// from the Snapshot attribute, or there is none when it is missing.
						item.SnapshotPath = NewSnapshotPath(ReadAttribute(child, "Snapshot", string.Empty));
						File.WriteAllBytes(item.SnapshotPath, Convert.FromBase64String(content));
					}
					m_Items.Add(item);
				}
			}
		}
	}
}
