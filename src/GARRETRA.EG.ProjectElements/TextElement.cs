using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Xml;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// An element whose content is a text kept in the project (a log, a note, a task's code).
	/// The views read Text; LocalFilePath is a temporary file holding the current text.
	/// </summary>
	public abstract class TextElement : Element, IExportable, IFileElement
	{
		private string m_Text = string.Empty;
		private string m_LocalFile;
		private string m_LocalFileText;

		/// <summary>Creates the element (used when reading a project file).</summary>
		protected TextElement()
		{
		}

		/// <summary>Creates the element with its label, in the given container.</summary>
		protected TextElement(string label, string container) : base(label, container)
		{
		}

		/// <summary>The text.</summary>
		public virtual string Text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		/// <summary>The extension of the exported text, without the dot.</summary>
		public abstract string DefaultExtension { get; }

		/// <summary>The label with the extension.</summary>
		public string DefaultFileName => Label + "." + DefaultExtension;

		/// <summary>Writes the text to the path.</summary>
		public void Export(SaveAsPath path)
		{
			if (path == null || path.fileInfo == null)
			{
				throw new ArgumentNullException("path");
			}
			File.WriteAllText(path.fileInfo.FullName, Text, Encoding.UTF8);
		}

		/// <summary>A temporary file holding the current text.</summary>
		public string LocalFilePath
		{
			get
			{
				string text = Text;
				if (m_LocalFile == null || m_LocalFileText != text || !File.Exists(m_LocalFile))
				{
					if (m_LocalFile == null)
					{
						string folder = Path.Combine(Path.GetTempPath(), "JalraLin", ID);
						Directory.CreateDirectory(folder);
						m_LocalFile = Path.Combine(folder, "content." + DefaultExtension);
					}
					File.WriteAllText(m_LocalFile, text, Encoding.UTF8);
					m_LocalFileText = text;
				}
				return m_LocalFile;
			}
		}

		/// <summary>The temporary file.</summary>
		public StringCollection AllLocalFilePaths => new StringCollection { LocalFilePath };

		/// <summary>True: the text is kept in the project file.</summary>
		public bool Embedded => true;

		/// <summary>Writes the text as a Text child node.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			writer.WriteElementString("Text", m_Text);
		}

		/// <summary>Reads the text.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			m_Text = ReadChildText(node, "Text", string.Empty);
		}
	}
}
