using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// A library of a server: a folder whose data sets are the files &lt;member&gt;.csv
	/// (comma separated, first line = column names).
	/// </summary>
	public class Library : Base
	{
		/// <summary>The extension of a data set file.</summary>
		public const string DataSetExtension = ".csv";

		internal Library(string name, string path, Server server)
			: base(name.ToUpperInvariant(), server)
		{
			Path = path;
		}

		/// <summary>The library's folder.</summary>
		public string Path { get; private set; }

		/// <summary>The data sets: names of the .csv files of the folder, without extension, sorted.</summary>
		public string[] Members
		{
			get
			{
				if (!Directory.Exists(Path))
				{
					return new string[0];
				}
				List<string> members = new List<string>();
				foreach (string file in Directory.GetFiles(Path, "*" + DataSetExtension))
				{
					if (string.Equals(System.IO.Path.GetExtension(file), DataSetExtension, StringComparison.OrdinalIgnoreCase))
					{
						members.Add(System.IO.Path.GetFileNameWithoutExtension(file));
					}
				}
				members.Sort(StringComparer.OrdinalIgnoreCase);
				return members.ToArray();
			}
		}

		/// <summary>Whether the library is assigned to this folder in the server's session.</summary>
		public bool IsAssigned
		{
			get
			{
				Server server = Server;
				if (!server.IsConnected)
				{
					return false;
				}
				string path = server.GARRETRAWorkspace().GetLibraryPath(Name);
				return path != null && string.Equals(System.IO.Path.GetFullPath(path), System.IO.Path.GetFullPath(Path), StringComparison.Ordinal);
			}
		}

		/// <summary>The data sets.</summary>
		public override Collection Children
		{
			get
			{
				Collection members = new Collection(StringComparer.Ordinal);
				foreach (string member in Members)
				{
					members.Add(new LibraryMember(member, this));
				}
				return members;
			}
		}

		/// <summary>Assigns the library in the server's session (connecting when needed).</summary>
		public void Assign()
		{
			Server.GARRETRAWorkspace().AssignLibrary(Name, Path);
		}

		/// <summary>DNA type of a library.</summary>
		protected internal override string DNAType
		{
			get { return LibraryType; }
		}

		/// <summary>Writes the folder.</summary>
		protected override void WriteDNA(XmlWriter writer)
		{
			writer.WriteElementString("FullPath", Path);
		}
	}
}
