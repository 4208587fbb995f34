using System;
using GARRETRA.EG.SDS.Metadata;
using GARRETRAInterop;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// Shortcuts to the broker's metadata profiles.
	/// </summary>
	public static class MetadataHelper
	{
		/// <summary>The (shared) broker.</summary>
		public static Broker Broker
		{
			get { return new Broker(); }
		}

		/// <summary>Whether the active profile is connected to a metadata server.</summary>
		public static bool IsActiveProviderConnected
		{
			get { return Broker.MetadataConfiguration.ActiveProvider.IsConnected; }
		}

		/// <summary>Whether the connected repository has folders where projects can be kept (work in progress).</summary>
		public static bool ActiveProviderHasWIP
		{
			get
			{
				MetadataServer session = ActiveSession;
				return session != null && session.Folders.Count > 0;
			}
		}

		/// <summary>Whether the default server names a server of the model.</summary>
		public static bool HaveValidDefaultServer
		{
			get
			{
				string name = Server.DefaultServerName;
				return !string.IsNullOrEmpty(name) && Broker.Root.Servers.Contains(name);
			}
		}

		/// <summary>The session of the active profile, or null when it is not connected.</summary>
		internal static MetadataServer ActiveSession
		{
			get { return Broker.MetadataConfiguration.ActiveProvider.Session; }
		}

		/// <summary>Makes <paramref name="provider"/> the active profile and connects it.</summary>
		/// <exception cref="MetadataException">The connection failed.</exception>
		public static void SetActiveProvider(Provider provider)
		{
			Broker.MetadataConfiguration.SetActiveProvider(provider);
		}

		/// <summary>Makes <paramref name="provider"/> the profile used at start and saves the profiles.</summary>
		public static void SetDefaultProvider(Provider provider)
		{
			MetadataConfiguration configuration = Broker.MetadataConfiguration;
			configuration.DefaultProviderName = provider.Name;
			configuration.Save();
		}
	}
}
