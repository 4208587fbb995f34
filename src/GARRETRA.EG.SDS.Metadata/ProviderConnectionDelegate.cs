using System;

namespace GARRETRA.EG.SDS.Metadata
{
	public delegate void ProviderConnectionDelegate(object sender, EventArgs e);
}
