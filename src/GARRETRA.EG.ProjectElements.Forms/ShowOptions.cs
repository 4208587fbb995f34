using System;

namespace GARRETRA.EG.ProjectElements.Forms
{
	public delegate void ShowOptions(object sender, EventArgs e);
}
