using System;

namespace GARRETRA.EG.SDS.Metadata
{
	/// <summary>
	/// Handles <see cref="MetadataConfiguration.ProviderChanging"/>.
	/// </summary>
	public delegate void ProviderChangeDelegate(object sender, ProviderChangeEventArgs e);
}
