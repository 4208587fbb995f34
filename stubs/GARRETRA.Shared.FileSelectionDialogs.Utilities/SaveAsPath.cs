// Stand-in for the maker's GARRETRA.Shared library: SaveAsPath, where something is saved: a file of this computer,
// or a file or data set in a folder or library of a server (GARRETRA.EG.SDS.Model).
using System;
using System.IO;
using System.Text;
using GARRETRA.EG.SDS.Model;

namespace GARRETRA.Shared.FileSelectionDialogs.Utilities
{
	/// <summary>
	/// Where something is saved: a local file (<see cref="fileInfo"/>), or a name in a server folder or library (<see cref="SDSParent"/>).
	/// </summary>
	public class SaveAsPath
	{
		/// <summary>A file of this computer.</summary>
		public SaveAsPath(FileInfo file)
		{
			if (file == null)
			{
				throw new ArgumentNullException("file");
			}
			fileInfo = file;
			FileName = file.Name;
			Encoding = Encoding.UTF8;
		}

		/// <summary>The file or data set <paramref name="fileName"/> in a server folder or library.</summary>
		public SaveAsPath(Base parent, string fileName)
		{
			if (parent == null)
			{
				throw new ArgumentNullException("parent");
			}
			SDSParent = parent;
			FileName = fileName ?? string.Empty;
			Folder folder = parent as Folder;
			if (folder != null)
			{
				fileInfo = new FileInfo(folder.MakePath(FileName));
			}
			Encoding = Encoding.UTF8;
		}

		/// <summary>The local file, or the file in a server folder (the server's machine is this one); null for a data set in a library.</summary>
		public FileInfo fileInfo { get; private set; }

		/// <summary>The server folder or library; null for a local file.</summary>
		public Base SDSParent { get; private set; }

		/// <summary>The server of <see cref="SDSParent"/>; null for a local file.</summary>
		public Server Server
		{
			get { return SDSParent == null ? null : SDSParent.Server; }
		}

		/// <summary>The name with its extension.</summary>
		public string FileName { get; private set; }

		/// <summary>The extension with its dot (empty when none).</summary>
		public string FileExtension
		{
			get { return Path.GetExtension(FileName); }
		}

		/// <summary>The name without its extension.</summary>
		public string FileNameNoExtension
		{
			get { return Path.GetFileNameWithoutExtension(FileName); }
		}

		/// <summary>The text encoding of the saved file (UTF-8 unless chosen otherwise).</summary>
		public Encoding Encoding { get; set; }
	}
}
