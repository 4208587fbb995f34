using System.Xml;
using GARRETRA.EG.SDS;
using GARRETRA.EG.SDS.Model;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// An information map of the metadata server used by the project; shortcuts in flows point to it.
	/// </summary>
	public class InformationMap : Element, ITaskInput
	{
		private GARRETRA.EG.SDS.Model.InformationMap m_SdsInfoMap;
		private string m_DNA;

		/// <summary>Creates the element (used when reading a project file).</summary>
		protected InformationMap()
		{
		}

		/// <summary>Creates the element for the map.</summary>
		public InformationMap(GARRETRA.EG.SDS.Model.InformationMap sdsInfoMap, string name, ProjectCollection project) : base(name, string.Empty)
		{
			m_SdsInfoMap = sdsInfoMap;
			m_DNA = sdsInfoMap == null ? null : sdsInfoMap.DNA;
			Name = name;
		}

		/// <summary>The name of the map.</summary>
		public string Name { get; private set; }

		/// <summary>The metadata object of the map; null when it cannot be found.</summary>
		public GARRETRA.EG.SDS.Model.InformationMap SdsInfoMap
		{
			get
			{
				if (m_SdsInfoMap == null && !string.IsNullOrEmpty(m_DNA))
				{
					try
					{
						m_SdsInfoMap = Base.FromDNA(m_DNA) as GARRETRA.EG.SDS.Model.InformationMap;
					}
					catch (SDSException)
					{
						return null;
					}
				}
				return m_SdsInfoMap;
			}
		}

		/// <summary>An information map.</summary>
		public override ElementType Type => ElementType.InformationMap;

		/// <summary>The information-map image.</summary>
		protected override Images.IMAGEID IconID => Images.IMAGEID.IMFOMAP;

		/// <summary>Writes the name and the descriptor of the map.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("Name", Name ?? string.Empty);
			base.WriteXml(writer);
			writer.WriteElementString("DNA", m_DNA ?? string.Empty);
		}

		/// <summary>Reads the name and the descriptor of the map.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			Name = ReadAttribute(node, "Name", Label);
			m_DNA = ReadChildText(node, "DNA", null);
		}
	}
}
