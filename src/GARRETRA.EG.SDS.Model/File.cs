using System;
using System.IO;
using System.Xml;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// A file of a server's file system.
	/// </summary>
	public class File : Base
	{
		/// <summary>
		/// How files are moved between the client and a server.
		/// </summary>
		public enum eAccessMode
		{
			/// <summary>Not encrypted.</summary>
			CLEAR,
			/// <summary>Encrypted.</summary>
			ENCRYPTED,
			/// <summary>The server's low-level file protocol.</summary>
			LOW_LEVEL,
			/// <summary>The workspace's high-level file service (the default).</summary>
			HIGH_LEVEL
		}

		private static readonly string[] s_DatabaseExtensions = { ".xls", ".xlsx", ".xlsm", ".mdb", ".accdb", ".dbf" };
		private static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp" };

		internal File(string fullPath, Base parent)
			: base(Path.GetFileName(fullPath), parent)
		{
			FullPath = fullPath;
		}

		/// <summary>The file's path.</summary>
		public string FullPath { get; private set; }

		/// <summary>Whether the file is a database (workbook, Access, dBase) whose tables are chosen separately.</summary>
		public bool IsDB
		{
			get { return Array.IndexOf(s_DatabaseExtensions, Path.GetExtension(FullPath).ToLowerInvariant()) >= 0; }
		}

		/// <summary>DNA type: an XML file (report), an image or another file.</summary>
		protected internal override string DNAType
		{
			get
			{
				string extension = Path.GetExtension(FullPath).ToLowerInvariant();
				return extension == ".xml" ? XmlFileType : Array.IndexOf(s_ImageExtensions, extension) >= 0 ? ImageType : FileType;
			}
		}

		/// <summary>Writes the path.</summary>
		protected override void WriteDNA(XmlWriter writer)
		{
			writer.WriteElementString("FullPath", FullPath);
		}
	}
}
