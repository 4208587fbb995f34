using System;

namespace GARRETRA.EG.ProjectElementViews
{
	/// <summary>
	/// Called by an OLAP view when the user asks for a slice of the cube it shows.
	/// </summary>
	public delegate void CreateSliceHandler();
}
