using System;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// A project kept in the metadata repository (work in progress).
	/// </summary>
	public class EGProject : MetadataObject
	{
		internal EGProject(string name, OMFolder folder)
			: base(name, folder, OMFolder.ProjectType)
		{
		}
	}
}
