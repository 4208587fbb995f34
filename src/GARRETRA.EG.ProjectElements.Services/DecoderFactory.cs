using System;
using System.IO;
using GARRETRA.EG.SDS.Model;
using GARRETRA.Shared;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;

namespace GARRETRA.EG.ProjectElements.Services
{
	/// <summary>
	/// Makes descriptors (DNADecoder) of files and data locations, and finds the file a descriptor names.
	/// </summary>
	public static class DecoderFactory
	{
		/// <summary>The descriptor of a file of this machine.</summary>
		public static DNADecoder Create(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException("path");
			}
			return new DNADecoder(Path.GetFullPath(path));
		}

		/// <summary>The descriptor of a file of this machine.</summary>
		public static DNADecoder Create(FileInfo file)
		{
			if (file == null)
			{
				throw new ArgumentNullException("file");
			}
			return new DNADecoder(file.FullName);
		}

		/// <summary>The descriptor of a place chosen in a save dialog: a local file, a data set of a server library or a file of a server folder.</summary>
		/// <exception cref="ArgumentException">The path names no such place.</exception>
		public static DNADecoder Create(SaveAsPath path)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			if (path.fileInfo != null)
			{
				return Create(path.fileInfo);
			}
			Library library = path.SDSParent as Library;
			if (library != null)
			{
				string member = path.FileNameNoExtension;
				DNADecoder decoder = new DNADecoder(DNADecoder.eTypes.GARRETRA_DA_SASDAT, member, 1);
				decoder.SetProperty(DNADecoder.eProperties.server, library.Server.Name);
				decoder.SetProperty(DNADecoder.eProperties.library, library.Name);
				decoder.SetProperty(DNADecoder.eProperties.PATH, Path.Combine(library.Path, member + Library.DataSetExtension));
				return decoder;
			}
			Folder folder = path.SDSParent as Folder;
			if (folder != null)
			{
				DNADecoder decoder = new DNADecoder(DNADecoder.eTypes.GARRETRA_DF_FILE, path.FileName, 1);
				decoder.SetProperty(DNADecoder.eProperties.server, folder.Server.Name);
				decoder.SetProperty(DNADecoder.eProperties.PATH, folder.MakePath(path.FileName));
				return decoder;
			}
			throw new ArgumentException("The path names neither a file nor a place on a server.", "path");
		}

		/// <summary>
		/// The file of this machine that holds what the descriptor names (the servers run on this machine):
		/// its local path, its path on the server, or the data set file in its library's folder; null when none.
		/// </summary>
		public static string GetLocalPath(DNADecoder decoder)
		{
			if (decoder == null)
			{
				return null;
			}
			string path = decoder.GetProperty(DNADecoder.eProperties.FULLNAME_PC);
			if (path.Length == 0)
			{
				path = decoder.GetProperty(DNADecoder.eProperties.PATH);
			}
			if (path.Length > 0)
			{
				return path;
			}
			string serverName = decoder.GetProperty(DNADecoder.eProperties.server);
			string libref = decoder.GetProperty(DNADecoder.eProperties.library);
			if (serverName.Length == 0 || libref.Length == 0)
			{
				return null;
			}
			Server server = new Broker().Root.Servers[serverName] as Server;
			Library library = server == null ? null : server.Libraries[libref] as Library;
			return library == null ? null : Path.Combine(library.Path, decoder.Name + Library.DataSetExtension);
		}

		/// <summary>The full name of what the descriptor names: server and path, or the display name.</summary>
		public static string GetFullPath(DNADecoder decoder)
		{
			if (decoder == null)
			{
				return null;
			}
			string local = GetLocalPath(decoder);
			if (local == null)
			{
				return decoder.DisplayName;
			}
			string server = decoder.GetProperty(DNADecoder.eProperties.server);
			return server.Length > 0 ? server + ":" + Path.GetFullPath(local) : Path.GetFullPath(local);
		}
	}
}
