using System;

namespace GARRETRA.EG.Controls.Parameters
{
	public delegate void GetValuesCallback(object sender, EventArgs e);
}
