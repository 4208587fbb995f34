using System;

namespace GARRETRA.EG.StoredProcessAuthoring
{
	public delegate void NewItemsAdder(object sender, EventArgs e);
}
