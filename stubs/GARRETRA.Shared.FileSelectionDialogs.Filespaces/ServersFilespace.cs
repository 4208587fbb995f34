// Stand-in for the maker's GARRETRA.Shared library: ServersFilespace, the servers the program knows, their libraries
// and their file systems, as the server model (GARRETRA.EG.SDS.Model) holds them.
using System;
using System.Collections.Generic;
using GARRETRA.EG.SDS.Model;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;

namespace GARRETRA.Shared.FileSelectionDialogs.Filespaces
{
	/// <summary>
	/// The servers: each holds its libraries (with their data sets) and its "Files" folder.
	/// </summary>
	public class ServersFilespace : Filespace
	{
		/// <summary>Creates the filespace; libraries and file systems can be browsed.</summary>
		public ServersFilespace()
		{
			CanNavigateLibraries = true;
			CanNavigateFilesystem = true;
		}

		/// <summary>"Servers".</summary>
		public override string Name
		{
			get { return "Servers"; }
		}

		/// <summary>Whether the libraries are listed.</summary>
		public bool CanNavigateLibraries { get; set; }

		/// <summary>Whether the servers' file systems are listed.</summary>
		public bool CanNavigateFilesystem { get; set; }

		/// <summary>Whether the files of MVS servers are hidden.</summary>
		public bool HideMVSFiles { get; set; }

		/// <summary>Whether database files may be opened to choose their tables (the stand-in always lists them as files).</summary>
		public bool AllowDBFileDrilldown { get; set; }

		/// <summary>The servers, or the libraries and folders and files at the location.</summary>
		protected internal override IList<DNADecoder> GetItems(DNADecoder location)
		{
			List<DNADecoder> items = new List<DNADecoder>();
			IEnumerable<object> children = location == null ? Cast(new Broker().Root.Servers) : Cast(((Base)location.CreateObject()).Children);
			foreach (Base item in children)
			{
				bool isFileSystem = item is Folder || item is File;
				if ((item is Library && !CanNavigateLibraries) || (isFileSystem && !CanNavigateFilesystem)
					|| (isFileSystem && HideMVSFiles && item.Server.FileSystem == Server.eFileSystem.MVS))
				{
					continue;
				}
				items.Add(new DNADecoder(item.DNA));
			}
			return items;
		}

		/// <summary>A save path in a library or folder.</summary>
		protected internal override SaveAsPath GetSaveAsPath(DNADecoder location, string fileName)
		{
			object target = location == null ? null : location.CreateObject();
			return target is Library || target is Folder ? new SaveAsPath((Base)target, fileName) : null;
		}

		private static IEnumerable<object> Cast(System.Collections.IEnumerable items)
		{
			foreach (object item in items ?? new object[0])
			{
				yield return item;
			}
		}
	}
}
