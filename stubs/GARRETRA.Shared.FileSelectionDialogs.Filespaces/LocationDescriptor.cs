// Stand-in for the maker's GARRETRA.Shared library: LocationDescriptor, a place in a filespace, as the file dialogs remember it.
using System;
using System.Xml;

namespace GARRETRA.Shared.FileSelectionDialogs.Filespaces
{
	/// <summary>
	/// A location in a filespace: the filespace's name and the location's descriptor (none: the top).
	/// Its <see cref="XML"/> form is <c>&lt;Location Filespace="name"&gt;DNA&lt;/Location&gt;</c>.
	/// </summary>
	public class LocationDescriptor
	{
		/// <summary>Makes the descriptor of <paramref name="location"/> (null: the top) in the named filespace.</summary>
		public LocationDescriptor(string filespaceName, DNADecoder location)
		{
			FilespaceName = filespaceName;
			Location = location;
		}

		/// <summary>The name of the filespace.</summary>
		public string FilespaceName { get; private set; }

		/// <summary>The location in it; null for the top.</summary>
		public DNADecoder Location { get; private set; }

		/// <summary>The descriptor's XML form.</summary>
		public string XML
		{
			get
			{
				XmlDocument doc = new XmlDocument();
				XmlElement root = doc.CreateElement("Location");
				root.SetAttribute("Filespace", FilespaceName);
				root.InnerText = Location == null ? string.Empty : Location.ToString();
				return root.OuterXml;
			}
		}

		/// <summary>The location of a folder of this computer.</summary>
		public static LocationDescriptor FromPath(string path)
		{
			return new LocationDescriptor(LocalFilespace.FilespaceName, new DNADecoder(path));
		}

		/// <summary>Reads an XML form; null when it is empty or unreadable.</summary>
		public static LocationDescriptor FromXML(string xml)
		{
			if (string.IsNullOrEmpty(xml))
			{
				return null;
			}
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xml);
				string dna = doc.DocumentElement.InnerText;
				return new LocationDescriptor(doc.DocumentElement.GetAttribute("Filespace"), dna.Length == 0 ? null : new DNADecoder(dna));
			}
			catch (XmlException)
			{
				return null;
			}
			catch (ArgumentException)
			{
				return null;
			}
		}
	}
}
