using System;
using System.Xml;
using GARRETRA.Shared;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>A data set described on the metadata server (an OMDataset), read through one of the analytics servers.</summary>
	public class OMData : Element, ITaskInput
	{
		private DNADecoder m_Decoder;
		private string m_Server = string.Empty;

		/// <summary>Creates the element (used when reading a project file).</summary>
		protected OMData()
		{
		}

		/// <summary>Creates the element for the data set the decoder names, read through the named server.</summary>
		public OMData(DNADecoder decoder, string serverName, string container) : base(decoder == null ? string.Empty : decoder.DisplayName, container)
		{
			if (decoder == null)
			{
				throw new ArgumentNullException("decoder");
			}
			m_Decoder = decoder;
			m_Server = serverName ?? string.Empty;
		}

		/// <summary>Data described by the metadata server.</summary>
		public override ElementType Type
		{
			get { return ElementType.OM_DATA_MODEL_DATA; }
		}

		/// <summary>The data image.</summary>
		protected override Images.IMAGEID IconID
		{
			get { return Images.IMAGEID.GARRETRA_16X16_DATA; }
		}

		/// <summary>The decoder naming the data set on the metadata server.</summary>
		public DNADecoder Decoder
		{
			get { return m_Decoder; }
		}

		/// <summary>The name of the server the data is read through.</summary>
		public string Server
		{
			get { return m_Server; }
		}

		/// <summary>True when both elements stand for the same data set read through the same server.</summary>
		public bool IsSameData(OMData other)
		{
			return other != null && m_Decoder.Equals(other.m_Decoder)
				&& string.Equals(m_Server, other.m_Server, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Writes the decoder and the server.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			writer.WriteAttributeString("DNA", m_Decoder.ToString());
			writer.WriteAttributeString("Server", m_Server);
		}

		/// <summary>Reads what WriteXml wrote.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			m_Decoder = new DNADecoder(ReadAttribute(node, "DNA", null));
			m_Server = ReadAttribute(node, "Server", string.Empty);
		}
	}
}
