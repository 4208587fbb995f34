using System;
using System.IO;
using System.Text;
using System.Xml;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// An object of the server model (server, library, data set, folder, file, metadata object).
	/// Each has a name, a parent and a DNA: the text that names it for the DNADecoder and for
	/// <see cref="FromDNA"/>, e.g. <c>&lt;DNA&gt;&lt;Type&gt;GARRETRA_DA_SASDAT&lt;/Type&gt;&lt;Name&gt;CLASS&lt;/Name&gt;&lt;Server&gt;Local&lt;/Server&gt;&lt;Library&gt;WORK&lt;/Library&gt;&lt;/DNA&gt;</c>.
	/// </summary>
	public abstract class Base
	{
		/// <summary>
		/// Whether an object holds others (container) or is an end item that can be opened (leaf).
		/// </summary>
		public enum eNodeType
		{
			/// <summary>Holds other objects.</summary>
			CONTAINER,
			/// <summary>An end item: a data set, a file, a stored process, ...</summary>
			LEAF
		}

		/// <summary>DNA type of a library (the DNADecoder's "table": a place that holds tables).</summary>
		internal const string LibraryType = "table";
		/// <summary>DNA type of a data set.</summary>
		internal const string DataSetType = "GARRETRA_DA_SASDAT";
		/// <summary>DNA type of a server file.</summary>
		internal const string FileType = "GARRETRA_DF_FILE";
		/// <summary>DNA type of a server XML file (a report).</summary>
		internal const string XmlFileType = "GARRETRA_DF_XML";
		/// <summary>DNA type of a server folder.</summary>
		internal const string FolderType = "GARRETRA_DF_FOLDER";
		/// <summary>DNA type of a server.</summary>
		internal const string ServerType = "SERVER";
		/// <summary>DNA type of an image on a server.</summary>
		internal const string ImageType = "GARRETRA_DS_IMAGE";

		/// <summary>
		/// Creates an object named <paramref name="name"/> under <paramref name="parent"/> (null for top objects).
		/// </summary>
		protected Base(string name, Base parent)
		{
			Name = name;
			Parent = parent;
		}

		/// <summary>The object's name.</summary>
		public string Name { get; protected set; }

		/// <summary>The object that holds this one, or null.</summary>
		public Base Parent { get; private set; }

		/// <summary>Container or leaf.</summary>
		public eNodeType NodeType
		{
			get { return Children == null ? eNodeType.LEAF : eNodeType.CONTAINER; }
		}

		/// <summary>The objects this one holds (read afresh on each call); null for a leaf.</summary>
		public virtual Collection Children
		{
			get { return null; }
		}

		/// <summary>The server this object belongs to, or null.</summary>
		public Server Server
		{
			get
			{
				Base b = this;
				while (b != null && !(b is Server))
				{
					b = b.Parent;
				}
				return (Server)b;
			}
		}

		/// <summary>The DNA that names this object.</summary>
		public string DNA
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
				{
					w.WriteStartElement("DNA");
					w.WriteElementString("Type", DNAType);
					w.WriteElementString("Name", Name);
					Server server = Server;
					if (server != null && server != this)
					{
						w.WriteElementString("Server", server.Name);
					}
					WriteDNA(w);
					w.WriteEndElement();
				}
				return sb.ToString();
			}
		}

		/// <summary>The DNA type (a DNADecoder.eTypes name).</summary>
		protected internal abstract string DNAType { get; }

		/// <summary>Writes the DNA elements beyond Type, Name and Server.</summary>
		protected virtual void WriteDNA(XmlWriter writer)
		{
		}

		/// <summary>
		/// Finds the object a DNA names in the current server model.
		/// </summary>
		/// <exception cref="SDSException">SDSPathDoesNotExist when the object is not there.</exception>
		public static Base FromDNA(string dna)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(dna);
			}
			catch (XmlException e)
			{
				throw new ArgumentException("Invalid DNA", "dna", e);
			}
			XmlElement root = doc.DocumentElement;
			string type = Value(root, "Type");
			string name = Value(root, "Name");
			Broker broker = new Broker();
			Base found = null;
			if (type == ServerType)
			{
				found = broker.Root.Servers[name];
			}
			else if (root["Path"] != null)
			{
				found = broker.Root.FindMetadataObject(Value(root, "Path"));
			}
			else
			{
				Server server = broker.Root.Servers[Value(root, "Server")] as Server;
				if (server != null)
				{
					found = type == LibraryType ? server.Libraries[name]
						: root["Library"] != null ? GetChild(server.Libraries[Value(root, "Library")], name)
						: server.GetFileObject(Value(root, "FullPath"));
				}
			}
			if (found == null)
			{
				throw new SDSException(eErrorCodes.SDSPathDoesNotExist, string.Format("{0} does not exist.", name));
			}
			return found;
		}

		/// <summary>The object's name.</summary>
		public override string ToString()
		{
			return Name;
		}

		private static Base GetChild(Base container, string name)
		{
			return container == null ? null : container.Children[name];
		}

		private static string Value(XmlElement root, string name)
		{
			XmlElement e = root[name];
			return e == null ? string.Empty : e.InnerText;
		}
	}
}
