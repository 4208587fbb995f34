using System;

namespace GARRETRA.EG.SDS.Metadata
{
	public class ProviderChangeEventArgs : EventArgs
	{
	}
}
