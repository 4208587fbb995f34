using System;
using System.Xml;
using GARRETRA.Shared;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// An OLAP cube of the project. The decoder names the cube and its OLAP server (HOST property);
	/// the element keeps the layout of its view (QueryViewManagerXML) and the metadata filter it was opened with.
	/// </summary>
	public class Cube : Element, ITaskInput
	{
		private DNADecoder m_Decoder;
		private string m_MetadataFilterXML = string.Empty;
		private string m_QueryViewManagerXML = string.Empty;

		/// <summary>Creates the element (used when reading a project file).</summary>
		protected Cube()
		{
		}

		/// <summary>Creates the cube element.</summary>
		/// <param name="label">Label of the element.</param>
		/// <param name="decoder">Decoder naming the cube on its OLAP server.</param>
		/// <param name="metadataFilterXML">The metadata filter the cube is opened with (empty for none).</param>
		/// <param name="container">ID of the process flow holding the element.</param>
		public Cube(string label, DNADecoder decoder, string metadataFilterXML, string container) : base(label, container)
		{
			if (decoder == null)
			{
				throw new ArgumentNullException("decoder");
			}
			m_Decoder = decoder;
			m_MetadataFilterXML = metadataFilterXML ?? string.Empty;
		}

		/// <summary>A cube.</summary>
		public override ElementType Type
		{
			get { return ElementType.CUBE; }
		}

		/// <summary>The cube image.</summary>
		protected override Images.IMAGEID IconID
		{
			get { return Images.IMAGEID.OLAP_CUBE; }
		}

		/// <summary>The decoder naming the cube and its server.</summary>
		public DNADecoder Decoder
		{
			get { return m_Decoder; }
		}

		/// <summary>The metadata filter the cube is opened with (empty for none).</summary>
		public string MetadataFilterXML
		{
			get { return m_MetadataFilterXML; }
		}

		/// <summary>The saved layout of the cube's view (dimensions, measures, filters), empty for the default layout.</summary>
		public string QueryViewManagerXML
		{
			get { return m_QueryViewManagerXML; }
			set { m_QueryViewManagerXML = value ?? string.Empty; }
		}

		/// <summary>Writes the decoder, the filter and the view layout.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			writer.WriteAttributeString("DNA", m_Decoder.ToString());
			writer.WriteElementString("MetadataFilter", m_MetadataFilterXML);
			writer.WriteElementString("QueryViewManager", m_QueryViewManagerXML);
		}

		/// <summary>Reads what WriteXml wrote.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			m_Decoder = new DNADecoder(ReadAttribute(node, "DNA", null));
			m_MetadataFilterXML = ReadChildText(node, "MetadataFilter", string.Empty);
			m_QueryViewManagerXML = ReadChildText(node, "QueryViewManager", string.Empty);
		}
	}
}
