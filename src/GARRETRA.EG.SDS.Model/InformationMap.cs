using System;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// An information map (a business view of data) registered in the metadata repository.
	/// </summary>
	public class InformationMap : MetadataObject
	{
		/// <summary>
		/// The kind of data the map describes.
		/// </summary>
		public enum eDataType
		{
			/// <summary>Tables.</summary>
			Relational,
			/// <summary>An OLAP cube read as a two-way table.</summary>
			Olap2WayTable,
			/// <summary>An OLAP cube.</summary>
			OlapCube
		}

		internal InformationMap(string name, OMFolder folder, string dataType)
			: base(name, folder, OMFolder.InformationMapType)
		{
			eDataType type;
			DataType = Enum.TryParse(dataType, out type) ? type : eDataType.Relational;
		}

		/// <summary>The kind of data the map describes.</summary>
		public eDataType DataType { get; private set; }
	}
}
