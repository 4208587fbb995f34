using System;
using System.IO;
using GARRETRA.EG.SDS;
using GARRETRA.EG.SDS.Metadata;
using GARRETRA.EG.SDS.Model;
using GARRETRA.EG.SDS.Model.Proxies;
using Xunit;
using File = System.IO.File;

namespace GARRETRA.EG.JalraLin.Tests.SDS
{
	/// <summary>
	/// Joins the non-parallel ServerModel collection because these tests switch the broker's shared
	/// active provider.
	/// </summary>
	[Collection("ServerModel")]
	public class MetadataTests : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own profiles file. File.Delete does not throw when the file
		/// was never written, so tests that never save can still dispose.
		/// </summary>
		private readonly string m_File = Path.Combine(Path.GetTempPath(), "sds-profiles-" + Guid.NewGuid().ToString("N") + ".xml");

		public void Dispose()
		{
			File.Delete(m_File);
		}

		[Fact]
		public void WithoutDefinedActionsEveryActionIsAllowedConnectedOrNot()
		{
			// This is the broker's shared configuration. The finally block must put the null
			// provider back, or later tests in the collection start out connected.
			MetadataConfiguration configuration = MetadataHelper.Broker.MetadataConfiguration;
			Provider local = new Provider("local", "localhost", Provider.DefaultPort, "me");
			try
			{
				// With nothing connected and no actions defined, every action counts as
				// authorized.
				Assert.False(MetadataHelper.IsActiveProviderConnected);
				Assert.False(ActionProxy.ActionExists(eProgID.ProjectSave));
				Assert.True(ActionProxy.IsAuthorized(eProgID.ProjectSave));
				Assert.True(ActionProxy.IsAuthorized(Broker.PublishingID));

				configuration.SetActiveProvider(local);
				Assert.True(MetadataHelper.IsActiveProviderConnected);
				Assert.Same(local, configuration.ActiveProvider);
				Assert.Equal(0, MetadataHelper.Broker.Root.Actions.Count);
				Assert.False(ActionProxy.ActionExists(eProgID.PROCESS_EDITOR));
				Assert.True(ActionProxy.IsAuthorized(eProgID.PROCESS_FLOW));
				Assert.True(ActionProxy.IsCustomTaskAuthorized(Guid.NewGuid().ToString()));
				Assert.True(MetadataHelper.ActiveProviderHasWIP);
				Assert.NotNull(MetadataHelper.Broker.Root.GetDeferredCollection(typeof(OMFolder))["Shared Data"]);
			}
			finally
			{
				// Switching back to the null provider is what disconnects local, as checked below.
				configuration.SetActiveProvider(configuration.Providers[NullProvider.NullProviderName]);
			}
			Assert.False(local.IsConnected);
		}

		[Fact]
		public void ProfileChangeCanBeCancelledAndAFailedConnectionKeepsTheActiveProfile()
		{
			MetadataConfiguration configuration = new MetadataConfiguration(m_File);
			Provider nullProvider = configuration.ActiveProvider;
			Assert.IsType<NullProvider>(nullProvider);
			Provider connected = null;
			configuration.ProviderConnected += (s, p) => connected = p;

			bool cancel = true;
			// The handler reads cancel each time the event is raised, so clearing it later lets
			// the next change through.
			configuration.ProviderChanging += (s, e) => e.Cancel = cancel;
			Provider local = new Provider("local", "localhost", 8561, "me");
			configuration.SetActiveProvider(local);
			Assert.Same(nullProvider, configuration.ActiveProvider);
			Assert.False(local.IsConnected);
			Assert.Null(connected);

			cancel = false;
			// The .invalid host name never resolves, so connecting is certain to fail.
			Provider remote = new Provider("remote", "metadata.invalid", 8561, "me");
			MetadataException failed = Assert.Throws<MetadataException>(() => configuration.SetActiveProvider(remote));
			Assert.Equal(eErrorCodes.CONNECT_FAILED, failed.ErrorCode);
			// A failed connection leaves the previous provider active.
			Assert.Same(nullProvider, configuration.ActiveProvider);

			configuration.SetActiveProvider(local);
			Assert.Same(local, configuration.ActiveProvider);
			Assert.Same(local, connected);
			configuration.SetActiveProvider(nullProvider);
			Assert.False(local.IsConnected);
		}

		[Fact]
		public void ProfilesAreSavedWithoutPasswordsAndAnUnreadableFileIsReported()
		{
			MetadataConfiguration configuration = new MetadataConfiguration(m_File);
			Assert.Equal(eState.OK, configuration.Status);
			Assert.Single(configuration.Providers);
			Provider p = new Provider("Site", "localhost", 9000, "ann") { Password = "secret" };
			configuration.Providers[p.Name] = p;
			configuration.DefaultProviderName = p.Name;
			configuration.Save();
			Assert.DoesNotContain("secret", File.ReadAllText(m_File));

			MetadataConfiguration loaded = new MetadataConfiguration(m_File);
			// The lower-case lookup shows that provider names match regardless of case.
			Provider site = loaded.Providers["site"];
			Assert.Equal(9000, site.Port);
			Assert.Equal("ann", site.User);
			Assert.Equal(string.Empty, site.Password);
			// DefaultProviderName makes the saved profile active on load, but it is not connected.
			Assert.Same(site, loaded.ActiveProvider);
			Assert.False(site.IsConnected);
			Assert.True(loaded.Providers.ContainsKey(NullProvider.NullProviderName));

			// Truncated XML makes the file unreadable.
			File.WriteAllText(m_File, "<Profiles><Profile");
			MetadataConfiguration broken = new MetadataConfiguration(m_File);
			Assert.Equal(eState.CONFIG_ERROR, broken.Status);
			Assert.IsType<NullProvider>(broken.ActiveProvider);
		}
	}
}
