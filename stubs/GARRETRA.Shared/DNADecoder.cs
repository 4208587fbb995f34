// Stand-in for the maker's GARRETRA.Shared library: DNADecoder, the descriptor ("DNA") of a file or data location.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using GARRETRA.EG.SDS;
using GARRETRA.EG.SDS.Model;
using GARRETRA.Shared.Exceptions;

namespace GARRETRA.Shared
{
	/// <summary>
	/// The descriptor ("DNA") of a file or data location: a file on this machine, an object on a server
	/// (a server, a library, a data set, a file or folder of the server's file system, a metadata object),
	/// or an element of the open project.
	/// <para>String form, shared with the server model (GARRETRA.EG.SDS.Model.Base.DNA / Base.FromDNA), written by
	/// <see cref="ToString"/> and read back by the string constructor: an XML element
	/// <c>&lt;DNA&gt;&lt;Type&gt;eTypes name&lt;/Type&gt;&lt;Name&gt;name&lt;/Name&gt;&lt;Server&gt;..&lt;/Server&gt;&lt;Library&gt;..&lt;/Library&gt;&lt;FullPath&gt;..&lt;/FullPath&gt;...&lt;/DNA&gt;</c>.
	/// Property elements: server = Server, library = Library, PATH = FullPath; the other eProperties under their own
	/// names; elements the decoder does not know (e.g. the metadata folder Path) are kept and written back unchanged.
	/// The string constructor also takes a rooted local path (a FILE_PC, or LOG_FILE_ID for *.log).</para>
	/// <para>What each kind holds: local files (FILE_PC, LOG_FILE_ID, local GARRETRA programs): Name = file name,
	/// FULLNAME_PC = full path; SERVER: Name = server name; table (a library): Name = libref, server, PATH = its folder;
	/// data sets (GARRETRA_DA_SASDAT, GARRETRA_DA_VIEWITEM, GARRETRA_DS_TDATA): Name = member, server, library, PATH = file;
	/// server files and folders (GARRETRA_DF_*, images): Name = file name, server, PATH = full path on the server;
	/// metadata objects: Name and the metadata Path; project elements (StoredProcessComponentOrProgram): Name = label,
	/// ElementUniqueID.</para>
	/// <para>Names sharing a value are synonyms of different callers: never two of them in one switch.</para>
	/// </summary>
	public class DNADecoder
	{
		/// <summary>
		/// The kinds of location.
		/// </summary>
		public enum eTypes
		{
			/// <summary>Unknown.</summary>
			Unknown = 0,
			/// <summary>A file on this machine.</summary>
			FILE_PC = 1,
			filename = FILE_PC, // synonym
			eFile = FILE_PC, // synonym (a project kept in a local file)
			/// <summary>A log file on this machine.</summary>
			LOG_FILE_ID = 2,
			/// <summary>A program file (local, or on a server with PATH).</summary>
			GARRETRA = 3,
			/// <summary>A program written by a wizard.</summary>
			EiWizard = 4,
			/// <summary>A server.</summary>
			SERVER = 10,
			/// <summary>A library of a server (the place that holds its tables).</summary>
			table = 11,
			/// <summary>A data set in a server library.</summary>
			GARRETRA_DA_SASDAT = 12,
			ChooserSLDecoder = GARRETRA_DA_SASDAT, // synonym (a data set chosen by server and library)
			/// <summary>A data view in a server library.</summary>
			GARRETRA_DA_VIEWITEM = 13,
			/// <summary>A table of a data source that is imported rather than read in place.</summary>
			GARRETRA_DS_TDATA = 14,
			/// <summary>A folder of a server's file system.</summary>
			GARRETRA_DF_FOLDER = 20,
			/// <summary>A file of a server's file system.</summary>
			GARRETRA_DF_FILE = 21,
			eServer = GARRETRA_DF_FILE, // synonym (a project kept on a server)
			/// <summary>An XML report file on a server.</summary>
			GARRETRA_DF_XML = 22,
			/// <summary>An image on a server.</summary>
			GARRETRA_DS_IMAGE = 23,
			/// <summary>A compressed image on a server.</summary>
			GARRETRA_DS_IMAGE_COMPRESSED = 24,
			/// <summary>A folder of the metadata repository.</summary>
			GARRETRA_IE_FOLDER = 25,
			/// <summary>A project kept in the metadata server's work-in-progress folders.</summary>
			eWork = 30,
			/// <summary>A stored process in the metadata folders.</summary>
			GARRETRA_IE_STORED_PROCESS = 31,
			/// <summary>An information map in the metadata folders.</summary>
			GARRETRA_DS_INFOMAP = 32,
			InformationMap = GARRETRA_DS_INFOMAP, // synonym
			/// <summary>A data set registered in the metadata folders.</summary>
			GARRETRA_DS_OMDATASET = 33,
			METAOBJECT = GARRETRA_DS_OMDATASET, // synonym
			OmpdsDecoder = GARRETRA_DS_OMDATASET, // synonym
			/// <summary>An OLAP cube.</summary>
			GARRETRA_DS_CUBE = 34,
			/// <summary>An analytic OLAP cube.</summary>
			GARRETRA_DS_ANALYTIC_CUBE = 35,
			/// <summary>An element (program, task or process flow) of the open project.</summary>
			StoredProcessComponentOrProgram = 40
		}

		/// <summary>
		/// The properties a descriptor may hold.
		/// </summary>
		public enum eProperties
		{
			/// <summary>The server's name.</summary>
			server = 1,
			SERVER = server, // synonym
			HOST = server, // synonym
			/// <summary>The library (libref).</summary>
			library = 2,
			/// <summary>The full path of a file on this machine.</summary>
			FULLNAME_PC = 3,
			/// <summary>The full path of the object on its server's machine (written as FullPath).</summary>
			PATH = 4,
			/// <summary>The file's type: its extension in upper case without the dot, unless set otherwise.</summary>
			IMPLEMENTATION_TYPE = 5,
			/// <summary>The unique id of a project element.</summary>
			ElementUniqueID = 6,
			/// <summary>The name shown to the user; see <see cref="DisplayName"/>.</summary>
			eDisplayName = 7,
			/// <summary>Metadata information kept with a project.</summary>
			MetadataInfo = 8
		}

		private eTypes m_Type;
		private string m_TypeName;
		private string m_Name;
		private readonly List<KeyValuePair<string, string>> m_Parts = new List<KeyValuePair<string, string>>();

		/// <summary>
		/// Reads a descriptor string (see the class summary) or a rooted local path.
		/// </summary>
		/// <exception cref="ArgumentException">The string is neither.</exception>
		public DNADecoder(string dna)
		{
			if (string.IsNullOrEmpty(dna))
			{
				throw new ArgumentException("Empty DNA", "dna");
			}
			if (dna.TrimStart().StartsWith("<", StringComparison.Ordinal))
			{
				Parse(dna);
			}
			else if (dna.IndexOfAny(Path.GetInvalidPathChars()) < 0 && Path.IsPathRooted(dna))
			{
				string fullName = Path.GetFullPath(dna);
				SetType(string.Equals(Path.GetExtension(fullName), ".log", StringComparison.OrdinalIgnoreCase) ? eTypes.LOG_FILE_ID : eTypes.FILE_PC);
				m_Name = Path.GetFileName(fullName);
				SetProperty(eProperties.FULLNAME_PC, fullName);
			}
			else
			{
				throw new ArgumentException("Invalid DNA: " + dna, "dna");
			}
		}

		/// <summary>
		/// Makes a descriptor of the given kind and name; the other parts are set with <see cref="SetProperty"/>.
		/// </summary>
		/// <param name="type">the kind of location</param>
		/// <param name="name">the item's own name</param>
		/// <param name="version">the version of the descriptor format (1)</param>
		public DNADecoder(eTypes type, string name, int version)
		{
			SetType(type);
			m_Name = name ?? string.Empty;
		}

		/// <summary>The kind of location.</summary>
		public eTypes Type
		{
			get { return m_Type; }
		}

		/// <summary>The item's own name (file name, libref, member, server name, element label).</summary>
		public string Name
		{
			get { return m_Name; }
		}

		/// <summary>
		/// The name shown to the user: the eDisplayName property when set, else the local full path,
		/// else "server:LIBRARY.MEMBER", "server:LIBRARY" or "server:path" for server items, else the name.
		/// </summary>
		public string DisplayName
		{
			get
			{
				string value = Part(eProperties.eDisplayName);
				if (value == null)
				{
					value = Part(eProperties.FULLNAME_PC);
				}
				if (value != null)
				{
					return value;
				}
				string server = GetProperty(eProperties.server);
				string library = GetProperty(eProperties.library);
				string inner = m_Type == eTypes.table ? m_Name : library.Length > 0 ? library + "." + m_Name : Part(eProperties.PATH) ?? m_Name;
				return server.Length > 0 && m_Type != eTypes.SERVER ? server + ":" + inner : inner;
			}
		}

		/// <summary>
		/// A property's value; empty when it is not set. eDisplayName falls back to <see cref="DisplayName"/>,
		/// IMPLEMENTATION_TYPE to the file's extension (upper case, no dot).
		/// </summary>
		public string GetProperty(eProperties property)
		{
			string value = Part(property);
			if (value != null)
			{
				return value;
			}
			if (property == eProperties.eDisplayName)
			{
				return DisplayName;
			}
			if (property == eProperties.IMPLEMENTATION_TYPE)
			{
				string file = Part(eProperties.FULLNAME_PC) ?? Part(eProperties.PATH) ?? m_Name;
				return Path.GetExtension(file).TrimStart('.').ToUpperInvariant();
			}
			return string.Empty;
		}

		/// <summary>
		/// Sets a property; null removes it.
		/// </summary>
		public void SetProperty(eProperties property, string value)
		{
			string key = KeyOf(property);
			m_Parts.RemoveAll(p => p.Key == key);
			if (value != null)
			{
				m_Parts.Add(new KeyValuePair<string, string>(key, value));
			}
		}

		/// <summary>
		/// True when the descriptor names an object of a server or of the metadata folders (see <see cref="CreateObject"/>).
		/// </summary>
		public bool CanCreateObject
		{
			get
			{
				switch (m_Type)
				{
					case eTypes.Unknown:
					case eTypes.FILE_PC:
					case eTypes.LOG_FILE_ID:
					case eTypes.EiWizard:
					case eTypes.StoredProcessComponentOrProgram:
						return false;
					case eTypes.GARRETRA:
						return Part(eProperties.server) != null;
					default:
						return true;
				}
			}
		}

		/// <summary>
		/// The server-model object the descriptor names (a Server, Library, data set, File, Folder, StoredProcess,
		/// InformationMap, OMDataset, ...), found in the current server model.
		/// </summary>
		/// <exception cref="ObjectNotFoundException">The object is not there.</exception>
		public object CreateObject()
		{
			if (!CanCreateObject)
			{
				throw new ObjectNotFoundException(string.Format("{0} is not an object of a server.", DisplayName));
			}
			try
			{
				return Base.FromDNA(ToString());
			}
			catch (SDSException e)
			{
				throw new ObjectNotFoundException(e.Message);
			}
		}

		/// <summary>
		/// The server-model object that holds the named one (the library of a data set, the folder of a file, ...).
		/// </summary>
		/// <exception cref="ObjectNotFoundException">The object or its container is not there.</exception>
		public object CreateParentObject()
		{
			Base parent = ((Base)CreateObject()).Parent;
			if (parent == null)
			{
				throw new ObjectNotFoundException(string.Format("{0} has no container.", DisplayName));
			}
			return parent;
		}

		/// <summary>
		/// The descriptor string (see the class summary).
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				w.WriteStartElement("DNA");
				w.WriteElementString("Type", m_TypeName);
				w.WriteElementString("Name", m_Name);
				foreach (KeyValuePair<string, string> part in m_Parts)
				{
					w.WriteElementString(part.Key, part.Value);
				}
				w.WriteEndElement();
			}
			return sb.ToString();
		}

		/// <summary>Two descriptors are equal when their strings are.</summary>
		public override bool Equals(object obj)
		{
			DNADecoder other = obj as DNADecoder;
			return other != null && string.Equals(ToString(), other.ToString(), StringComparison.Ordinal);
		}

		/// <summary>The hash of the descriptor string.</summary>
		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		private void Parse(string dna)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(dna);
			}
			catch (XmlException e)
			{
				throw new ArgumentException("Invalid DNA: " + dna, "dna", e);
			}
			XmlElement root = doc.DocumentElement;
			XmlElement type = root["Type"];
			if (root.Name != "DNA" || type == null)
			{
				throw new ArgumentException("DNA without a type: " + dna, "dna");
			}
			m_TypeName = type.InnerText;
			m_Type = Enum.IsDefined(typeof(eTypes), m_TypeName) ? (eTypes)Enum.Parse(typeof(eTypes), m_TypeName) : eTypes.Unknown;
			m_Name = string.Empty;
			foreach (XmlNode node in root.ChildNodes)
			{
				XmlElement e = node as XmlElement;
				if (e == null || e == type)
				{
					continue;
				}
				if (e.Name == "Name")
				{
					m_Name = e.InnerText;
				}
				else
				{
					m_Parts.Add(new KeyValuePair<string, string>(e.Name, e.InnerText));
				}
			}
		}

		private void SetType(eTypes type)
		{
			m_Type = type;
			switch (type)
			{
				// synonyms: write the name the server model reads
				case eTypes.FILE_PC: m_TypeName = "FILE_PC"; break;
				case eTypes.GARRETRA_DA_SASDAT: m_TypeName = "GARRETRA_DA_SASDAT"; break;
				case eTypes.GARRETRA_DF_FILE: m_TypeName = "GARRETRA_DF_FILE"; break;
				case eTypes.GARRETRA_DS_INFOMAP: m_TypeName = "GARRETRA_DS_INFOMAP"; break;
				case eTypes.GARRETRA_DS_OMDATASET: m_TypeName = "GARRETRA_DS_OMDATASET"; break;
				default: m_TypeName = type.ToString(); break;
			}
		}

		private string Part(eProperties property)
		{
			string key = KeyOf(property);
			foreach (KeyValuePair<string, string> part in m_Parts)
			{
				if (part.Key == key)
				{
					return part.Value;
				}
			}
			return null;
		}

		private static string KeyOf(eProperties property)
		{
			switch (property)
			{
				case eProperties.server: return "Server";
				case eProperties.library: return "Library";
				case eProperties.PATH: return "FullPath";
				default: return property.ToString();
			}
		}
	}
}
