using System;

namespace GARRETRA.EG.SDS.Metadata
{
	public delegate void ProviderChangeDelegate(object sender, EventArgs e);
}
