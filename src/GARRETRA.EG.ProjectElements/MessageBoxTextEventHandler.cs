using System;

namespace GARRETRA.EG.ProjectElements
{
	public delegate void MessageBoxTextEventHandler(object sender, EventArgs e);
}
