using System;

namespace GARRETRA.EG.ProjectElementViews
{
	public delegate void ElementViewEventHandler(object sender, EventArgs e);
}
