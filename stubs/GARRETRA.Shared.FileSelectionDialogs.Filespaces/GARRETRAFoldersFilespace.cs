// Stand-in for the maker's GARRETRA.Shared library: GARRETRAFoldersFilespace, the folders of the metadata repository
// (stored processes, information maps, data sets, projects), as the server model holds them.
using System;
using System.Collections.Generic;
using GARRETRA.EG.SDS;
using GARRETRA.EG.SDS.Model;

namespace GARRETRA.Shared.FileSelectionDialogs.Filespaces
{
	/// <summary>
	/// The metadata folders, showing the folders and the objects of the types asked for.
	/// </summary>
	public class GARRETRAFoldersFilespace : Filespace
	{
		private readonly Type[] m_TypesShown;

		/// <summary>Creates the filespace showing objects of the given server-model types (e.g. typeof(StoredProcess)).</summary>
		public GARRETRAFoldersFilespace(Type[] typesShown)
		{
			m_TypesShown = typesShown ?? new Type[0];
			InformationMapTypesShown = new List<InformationMap.eDataType>();
		}

		/// <summary>"Folders".</summary>
		public override string Name
		{
			get { return "Folders"; }
		}

		/// <summary>The kinds of information map shown besides the relational ones; empty shows all.</summary>
		public List<InformationMap.eDataType> InformationMapTypesShown { get; private set; }

		/// <summary>The top folders, or the sub-folders and shown objects of a folder.</summary>
		/// <exception cref="SDSException">No metadata profile is connected.</exception>
		protected internal override IList<DNADecoder> GetItems(DNADecoder location)
		{
			if (!MetadataHelper.IsActiveProviderConnected)
			{
				throw new SDSException(eErrorCodes.NO_METADATA_CONNECTION, "No metadata profile is connected: connect one to see its folders.");
			}
			List<DNADecoder> items = new List<DNADecoder>();
			Collection children = location == null ? new Broker().Root.GetDeferredCollection(typeof(OMFolder)) : ((Base)location.CreateObject()).Children;
			foreach (Base item in children)
			{
				InformationMap map = item as InformationMap;
				bool shown = item is OMFolder || (Array.Exists(m_TypesShown, t => t.IsInstanceOfType(item))
					&& (map == null || map.DataType == InformationMap.eDataType.Relational || InformationMapTypesShown.Count == 0 || InformationMapTypesShown.Contains(map.DataType)));
				if (shown)
				{
					items.Add(new DNADecoder(item.DNA));
				}
			}
			return items;
		}
	}
}
