using System;

namespace GARRETRA.EG.Controls.Parameters
{
	public delegate void BrowseForDataSource(object sender, EventArgs e);
}
