namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A shortcut in a flow to an information map of the project.
	/// </summary>
	public class ShortCutToInfoMap : ShortCutToElement, ITaskInput
	{
		/// <summary>Creates the element (used when reading a project file).</summary>
		protected ShortCutToInfoMap()
		{
		}

		/// <summary>Creates a shortcut to the map, in the given container.</summary>
		public ShortCutToInfoMap(InformationMap infoMap, string container) : base(infoMap, container)
		{
		}

		/// <summary>The metadata object of the map; null when it cannot be found.</summary>
		public GARRETRA.EG.SDS.Model.InformationMap SdsInfoMap
		{
			get
			{
				InformationMap map = ReferenceElement as InformationMap;
				return map == null ? null : map.SdsInfoMap;
			}
		}
	}
}
