using System;
using System.Xml;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// An object kept in a folder of the metadata repository (folder, stored process, information map, ...).
	/// </summary>
	public abstract class MetadataObject : Base
	{
		private readonly string m_Type;

		internal MetadataObject(string name, OMFolder folder, string type)
			: base(name, folder)
		{
			m_Type = type;
		}

		/// <summary>The object's path in the repository, "/Folder/Name".</summary>
		public string Path
		{
			get
			{
				OMFolder folder = Parent as OMFolder;
				return (folder == null ? string.Empty : folder.Path) + "/" + Name;
			}
		}

		/// <summary>The DNA type of the object.</summary>
		protected internal override string DNAType
		{
			get { return m_Type; }
		}

		/// <summary>Writes the path.</summary>
		protected override void WriteDNA(XmlWriter writer)
		{
			writer.WriteElementString("Path", Path);
		}
	}
}
