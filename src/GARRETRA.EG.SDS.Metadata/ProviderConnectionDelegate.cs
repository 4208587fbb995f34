using System;

namespace GARRETRA.EG.SDS.Metadata
{
	/// <summary>
	/// Handles <see cref="MetadataConfiguration.ProviderConnected"/>: <paramref name="provider"/> is the new active profile.
	/// </summary>
	public delegate void ProviderConnectionDelegate(object sender, Provider provider);
}
