/*
 * Tests the recovery manager against a fresh folder per test instance, removed in Dispose if it
 * was created. A later run is simulated by building another manager on the same folder. Also tests
 * reading the site number from a licence log.
 */
using System;
using System.IO;
using GARRETRA.EG.InstallInfo;
using Broker = GARRETRA.EG.SDS.Model.Broker;
using Server = GARRETRA.EG.SDS.Model.Server;
using GARRETRA.EG.Utilities;
using GARRETRA.Shared;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.Utilities
{
	public class RecoveryTests : IDisposable
	{
		private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "recovery-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(m_Folder))
			{
				Directory.Delete(m_Folder, true);
			}
		}

		[Fact]
		public void RecoveryCopiesOutliveTheRunUntilTheProjectClosesNormally()
		{
			EGProjectRecoveryManager manager = new EGProjectRecoveryManager(m_Folder);
			DNADecoder saved = new DNADecoder(Path.Combine(m_Folder, "work.egp"));
			// A null decoder stands for an unsaved project. It gets a recovery file separate from
			// the saved one's, and asking again with true returns the same info object.
			EGProjectRecoveryInfo unsavedInfo = manager.InfoForProject(null, false);
			EGProjectRecoveryInfo savedInfo = manager.InfoForProject(saved, false);
			Assert.Same(savedInfo, manager.InfoForProject(saved, true));
			Assert.NotEqual(unsavedInfo.RecoveryFilePath, savedInfo.RecoveryFilePath);
			Assert.Equal(".egp", Path.GetExtension(savedInfo.RecoveryFilePath));
			// Nothing counts as recoverable until a recovery file is written.
			Assert.Empty(manager.RecoverableProjects);

			File.WriteAllText(unsavedInfo.RecoveryFilePath, "copy 1");
			File.WriteAllText(savedInfo.RecoveryFilePath, "copy 2");
			DNADecoder renamed = new DNADecoder(Path.Combine(m_Folder, "final.egp"));
			// After the rename, the recovery file path stays the same but the next run reports the
			// new project name.
			manager.ProjectRenamed(saved, renamed);

			EGProjectRecoveryManager nextRun = new EGProjectRecoveryManager(m_Folder);
			// A new manager on the folder finds both copies, as it would after a run that ended
			// without closing its projects.
			Assert.Equal(2, nextRun.RecoverableProjects.Count);
			EGProjectRecoveryInfo found = nextRun.InfoForProject(renamed, false);
			Assert.Equal(savedInfo.RecoveryFilePath, found.RecoveryFilePath);
			Assert.Equal("final.egp", found.ProjectName);

			// DeleteInfo removes the recovery file, leaving only the unsaved project's copy.
			nextRun.DeleteInfo(found);
			Assert.False(File.Exists(savedInfo.RecoveryFilePath));
			Assert.Single(new EGProjectRecoveryManager(m_Folder).RecoverableProjects);
		}

		[Fact]
		public void SiteNumberIsTakenOnlyFromALicenceReport()
		{
			// A log that only echoes the SETINIT code is not a licence report, and null gives
			// null. Only a "Site number:" line yields a number.
			Assert.Null(GARRETRAProductsHelper.SiteNumberInLog("1          " + GARRETRAProductsHelper.SetinitCode + "\nNOTE: PROCEDURE SETINIT used.\n"));
			Assert.Null(GARRETRAProductsHelper.SiteNumberInLog(null));
			Assert.Equal("70012345", GARRETRAProductsHelper.SiteNumberInLog("Product expiration dates:\n  Site number:  70012345\n"));

			Server server = (Server)new Broker().Root.Servers[Server.DefaultServerName];
			string before = SharedEnvironment.SiteNumber;
			// With this unconnected server, discovery gives null and leaves the shared site number
			// unchanged.
			Assert.Null(GARRETRAProductsHelper.DiscoverSiteNumber(server));
			Assert.Equal(before, SharedEnvironment.SiteNumber);
		}
	}
}
