using System;

namespace GARRETRA.EG.SDS.Model
{
	public delegate void BrokerEventHandler(object sender, EventArgs e);
}
