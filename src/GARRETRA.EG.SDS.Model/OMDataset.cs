using System;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// A data set registered in the metadata repository (its server is chosen when it is opened).
	/// </summary>
	public class OMDataset : MetadataObject
	{
		internal OMDataset(string name, OMFolder folder)
			: base(name, folder, OMFolder.OMDatasetType)
		{
		}
	}
}
