using System;
using System.ComponentModel;

namespace GARRETRA.EG.SDS.Metadata
{
	/// <summary>
	/// The profile about to become active; setting Cancel keeps the current one.
	/// </summary>
	public class ProviderChangeEventArgs : CancelEventArgs
	{
		/// <summary>Creates the arguments.</summary>
		public ProviderChangeEventArgs(Provider newProvider)
		{
			NewProvider = newProvider;
		}

		/// <summary>The profile about to become active.</summary>
		public Provider NewProvider { get; private set; }
	}
}
