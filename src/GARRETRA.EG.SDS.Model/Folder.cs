using System;
using System.IO;
using System.Xml;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// A folder of a server's file system.
	/// </summary>
	public class Folder : Base
	{
		internal Folder(string name, string fullPath, Base parent)
			: base(name, parent)
		{
			FullPath = fullPath;
		}

		/// <summary>The folder's path.</summary>
		public string FullPath { get; private set; }

		/// <summary>The files of the folder (by file name with extension).</summary>
		public Collection Files
		{
			get
			{
				Collection files = NewCollection();
				if (Directory.Exists(FullPath))
				{
					foreach (string file in SortedNames(Directory.GetFiles(FullPath)))
					{
						files.Add(new File(file, this));
					}
				}
				return files;
			}
		}

		/// <summary>The sub-folders, then the files.</summary>
		public override Collection Children
		{
			get
			{
				Collection children = NewCollection();
				if (Directory.Exists(FullPath))
				{
					foreach (string folder in SortedNames(Directory.GetDirectories(FullPath)))
					{
						children.Add(new Folder(Path.GetFileName(folder), folder, this));
					}
				}
				foreach (Base file in Files)
				{
					children.Add(file);
				}
				return children;
			}
		}

		/// <summary>The path of <paramref name="name"/> in this folder.</summary>
		public string MakePath(string name)
		{
			return Path.Combine(FullPath, name);
		}

		/// <summary>DNA type of a folder.</summary>
		protected internal override string DNAType
		{
			get { return FolderType; }
		}

		/// <summary>Writes the path.</summary>
		protected override void WriteDNA(XmlWriter writer)
		{
			writer.WriteElementString("FullPath", FullPath);
		}

		private static Collection NewCollection()
		{
			return new Collection(Path.DirectorySeparatorChar == '\\' ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
		}

		private static string[] SortedNames(string[] paths)
		{
			Array.Sort(paths, StringComparer.OrdinalIgnoreCase);
			return paths;
		}
	}
}
