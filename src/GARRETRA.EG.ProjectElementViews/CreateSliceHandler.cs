using System;

namespace GARRETRA.EG.ProjectElementViews
{
	public delegate void CreateSliceHandler(object sender, EventArgs e);
}
