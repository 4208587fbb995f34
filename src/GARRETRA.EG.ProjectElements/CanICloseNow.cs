using System;

namespace GARRETRA.EG.ProjectElements
{
	public delegate void CanICloseNow(object sender, EventArgs e);
}
