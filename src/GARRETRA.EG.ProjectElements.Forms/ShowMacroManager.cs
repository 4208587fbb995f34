using System;

namespace GARRETRA.EG.ProjectElements.Forms
{
	public delegate void ShowMacroManager(object sender, EventArgs e);
}
