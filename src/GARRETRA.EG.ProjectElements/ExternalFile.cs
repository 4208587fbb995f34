using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Xml;
using GARRETRA.EG.ProjectElements.Services;
using GARRETRA.Shared;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A file added to the project as it is (text, HTML, PDF, office document, report, ...), on this
	/// machine or on a server.
	/// </summary>
	public class ExternalFile : Element, IFileElement, IExportable, IOpenWith
	{
		/// <summary>Creates the element (used when reading a project file).</summary>
		protected ExternalFile()
		{
		}

		/// <summary>Creates the element for the file the decoder names.</summary>
		public ExternalFile(DNADecoder decoder, ExternalFileType fileType, ProjectCollection project) : base(decoder == null ? string.Empty : decoder.Name, string.Empty)
		{
			if (decoder == null)
			{
				throw new ArgumentNullException("decoder");
			}
			Decoder = decoder;
			ExternalFileType = fileType;
		}

		/// <summary>Where the file is.</summary>
		public DNADecoder Decoder { get; private set; }

		/// <summary>The kind of content.</summary>
		public ExternalFileType ExternalFileType { get; private set; }

		/// <summary>The server that holds the file; empty for a file of this machine.</summary>
		public string HostLocation => Decoder.GetProperty(DNADecoder.eProperties.server);

		/// <summary>An external file.</summary>
		public override ElementType Type => ElementType.ExternalFile;

		/// <summary>The file image.</summary>
		protected override Images.IMAGEID IconID => Images.IMAGEID.GARRETRA_16X16_OPEN_FILE;

		/// <summary>The path of the file on this machine.</summary>
		public string LocalFilePath => DecoderFactory.GetLocalPath(Decoder);

		/// <summary>The file.</summary>
		public StringCollection AllLocalFilePaths => new StringCollection { LocalFilePath };

		/// <summary>False: the content stays in its file.</summary>
		public bool Embedded => false;

		/// <summary>The text of the file.</summary>
		/// <exception cref="FileNotFoundException">The file does not exist.</exception>
		public string Text => File.ReadAllText(LocalFilePath);

		/// <summary>The extension of the file, without the dot.</summary>
		public string DefaultExtension => Path.GetExtension(Decoder.Name).TrimStart('.');

		/// <summary>The file name.</summary>
		public string DefaultFileName => Decoder.Name;

		/// <summary>Copies the file to the path.</summary>
		public void Export(SaveAsPath path)
		{
			if (path == null || path.fileInfo == null)
			{
				throw new ArgumentNullException("path");
			}
			File.Copy(LocalFilePath, path.fileInfo.FullName, true);
		}

		/// <summary>Opens the file with the program the system registers for it.</summary>
		public void OpenWithSystemViewer()
		{
			Process.Start(new ProcessStartInfo(LocalFilePath) { UseShellExecute = true });
		}

		/// <summary>Files can be opened in the office programs.</summary>
		public override bool CanSendToWord => ExternalFileType == ExternalFileType.RTF || ExternalFileType == ExternalFileType.PLAINTEXT || ExternalFileType == ExternalFileType.HTML_DUMP;

		/// <summary>Writes where the file is and its kind.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("DNA", Decoder.ToString());
			writer.WriteAttributeString("FileType", ExternalFileType.ToString());
			base.WriteXml(writer);
		}

		/// <summary>Reads where the file is and its kind.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			Decoder = new DNADecoder(ReadAttribute(node, "DNA", string.Empty));
			ExternalFileType type;
			ExternalFileType = Enum.TryParse(ReadAttribute(node, "FileType", "PLAINTEXT"), out type) ? type : ExternalFileType.PLAINTEXT;
		}
	}
}
