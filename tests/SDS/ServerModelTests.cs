/*
 * Tests the server model: a Workspace that numbers submitted lines and notes each step, library
 * assignment, a servers file read by Root, connecting and disconnecting a server, and finding
 * objects again from their DNA strings. ServerModelCollection defines the "ServerModel" collection
 * with parallel runs disabled. This class and the submitter tests both join it, since Broker's
 * events are static and shared. Each test gets its own temporary folder.
 */
using System;
using System.ComponentModel;
using System.IO;
using GARRETRA.EG.SDS;
using GARRETRA.EG.SDS.Model;
using GARRETRAInterop;
using Xunit;
using File = System.IO.File;

namespace GARRETRA.EG.JalraLin.Tests.SDS
{
	/// <summary>Tests touching the shared server model run one at a time.</summary>
	[CollectionDefinition("ServerModel", DisableParallelization = true)]
	public class ServerModelCollection
	{
	}

	[Collection("ServerModel")]
	public class ServerModelTests : IDisposable
	{
		private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "sds-tests-" + Guid.NewGuid().ToString("N"));

		public ServerModelTests()
		{
			Directory.CreateDirectory(m_Folder);
		}

		public void Dispose()
		{
			Directory.Delete(m_Folder, true);
		}

		[Fact]
		public void SubmittedLinesAreNumberedAcrossSubmissionsWithANoteAfterEachStep()
		{
			Workspace workspace = new Workspace(m_Folder, null, null);
			try
			{
				string first = workspace.Submit("data a;\n  x = 1;\nproc print data=a;\nrun;\n%let y=2;\n");
				string[] lines = first.Replace("\r\n", "\n").Split('\n');
				Assert.StartsWith("1 ", lines[0]);
				Assert.Contains("NOTE: DATA step ended (lines 1-2).", first);
				Assert.Contains("NOTE: PROCEDURE PRINT step ended (lines 3-4).", first);
				// A step's note must come before the first line of the next step, so the step is
				// closed where the next one begins.
				Assert.True(first.IndexOf("DATA step ended") < first.IndexOf(string.Format("{0,-10} proc print", 3)), "a step ends where the next one starts");
				Assert.Contains(string.Format("{0,-10} %let y=2;", 5), first);

				string second = workspace.Submit("proc means;");
				Assert.StartsWith("6 ", second);
				Assert.Contains("NOTE: PROCEDURE MEANS step ended (lines 6-6).", second);
			}
			finally
			{
				workspace.Close();
			}
		}

		[Fact]
		public void LibnameAssignsAnExistingFolderOnlyAndCloseRemovesWork()
		{
			Workspace workspace = new Workspace(m_Folder, null, null);
			string work = workspace.GetLibraryPath("work");
			// The work library is expected to exist as a folder right after the Workspace is
			// created.
			Assert.True(Directory.Exists(work));

			// Both double and single quotes are accepted around a path. A path that does not exist
			// is not assigned, and the log says so.
			string log = workspace.Submit(string.Format("libname mine \"{0}\";\nlibname gone '{1}';", m_Folder, Path.Combine(m_Folder, "missing")));
			// The libref was written as "mine" and is found as "MINE", with its path made full by
			// Path.GetFullPath.
			Assert.Equal(Path.GetFullPath(m_Folder), workspace.GetLibraryPath("MINE"));
			Assert.Null(workspace.GetLibraryPath("GONE"));
			Assert.Contains("NOTE: Library GONE does not exist.", log);
			Assert.Equal(new[] { "MINE", "WORK" }, workspace.Librefs);
			// An 11-character libref is rejected with ArgumentException.
			Assert.Throws<ArgumentException>(() => workspace.AssignLibrary("toolongname", m_Folder));

			// Close is expected to delete the work folder and clear every libref.
			workspace.Close();
			Assert.False(Directory.Exists(work));
			Assert.Empty(workspace.Librefs);
		}

		[Fact]
		public void ServersFileGivesServersLibrariesAndDefaultWithFallbacks()
		{
			string file = Path.Combine(m_Folder, "Servers.xml");
			File.WriteAllText(file, string.Format("<Servers default=\"Other\"><Server name=\"A\" host=\"localhost\" files=\"{0}\">"
				+ "<Library name=\"lib1\" path=\"{0}\" /></Server><Server name=\"Other\" /></Servers>", m_Folder));
			Root root = new Root(file);
			Assert.Equal(2, root.Count);
			Assert.Equal("Other", root.DefaultServerName);
			// Server "A" is found as "a" and its library "lib1" as "LIB1", so both lookups are
			// expected to ignore case. Other has no host attribute yet reports "localhost".
			Server a = (Server)root.Servers.GetByName("a");
			Library lib = (Library)a.Libraries["LIB1"];
			Assert.Equal(Path.GetFullPath(m_Folder), lib.Path);
			Assert.Equal("localhost", ((Server)root["Other"]).Host);

			// When the default names a server that does not exist, the first server, B, becomes
			// the default.
			File.WriteAllText(file, "<Servers default=\"Nowhere\"><Server name=\"B\" /></Servers>");
			root.Load(file);
			Assert.Equal("B", root.DefaultServerName);

			// Broken XML leaves only one server, with "Local" as the default. B is gone, so Load
			// replaces the earlier servers rather than adding to them.
			File.WriteAllText(file, "<Servers><Server");
			root.Load(file);
			Assert.Equal(1, root.Count);
			Assert.Equal("Local", root.DefaultServerName);
			Assert.Null(root["B"]);
		}

		[Fact]
		public void ConnectingAssignsWorkAndLibrariesAndDisconnectCanBeCancelled()
		{
			string data = Path.Combine(m_Folder, "data");
			string file = Path.Combine(m_Folder, "Servers.xml");
			File.WriteAllText(file, string.Format("<Servers><Server name=\"S\"><Library name=\"Mine\" path=\"{0}\" /></Server></Servers>", data));
			Server server = (Server)new Root(file)["S"];
			// The library is listed before connecting, with no members. Its folder has not been
			// created by the test.
			Assert.Equal(new[] { "MINE" }, Names(server.Libraries));
			Assert.Empty(((Library)server.Libraries["MINE"]).Members);

			int changes = 0;
			bool cancel = true;
			// The events are static, so each handler checks the sender and both are removed in
			// finally.
			EventHandler changed = (s, e) => { if (s == server) changes++; };
			BrokerEventHandler before = (s, e) => { if (s == server) e.Cancel = cancel; };
			Broker.StateChanged += changed;
			Broker.BeforeServerDisconnect += before;
			try
			{
				Workspace workspace = server.GARRETRAWorkspace();
				// The first call connects and the second returns the same Workspace. Connecting is
				// expected to raise StateChanged twice and add WORK.
				Assert.Same(workspace, server.GARRETRAWorkspace());
				Assert.Equal(2, changes);
				Assert.True(server.IsConnected);
				Assert.Equal(string.Empty, server.SetinitWarning);
				Assert.Equal(new[] { "MINE", "WORK" }, Names(server.Libraries));

				Library mine = (Library)server.Libraries["MINE"];
				Assert.True(mine.IsAssigned);
				File.WriteAllText(Path.Combine(data, "class.csv"), "name,age\nAl,14\n");
				File.WriteAllText(Path.Combine(data, "notes.txt"), "not a data set");
				// Only the CSV counts as a member, and it is named without its extension.
				Assert.Equal(new[] { "class" }, mine.Members);

				// While the handler cancels, Disconnect returns false and the server stays
				// connected.
				Assert.False(server.Disconnect());
				Assert.True(server.IsConnected);

				cancel = false;
				string work = workspace.GetLibraryPath("WORK");
				// A disconnect that goes ahead deletes the work folder, unassigns MINE and drops
				// WORK from the list.
				Assert.True(server.Disconnect());
				Assert.False(server.IsConnected);
				Assert.False(Directory.Exists(work));
				Assert.False(mine.IsAssigned);
				Assert.Equal(new[] { "MINE" }, Names(server.Libraries));
			}
			finally
			{
				Broker.StateChanged -= changed;
				Broker.BeforeServerDisconnect -= before;
				// Runs even when an assert fails. The handlers are already removed, so nothing can
				// cancel this disconnect.
				server.Disconnect();
			}
		}

		[Fact]
		public void DnaOfServerObjectsFindsThemAgainAndMissingOnesFail()
		{
			Server server = (Server)new Broker().Root.Servers[Server.DefaultServerName];
			server.GARRETRAWorkspace();
			Library work = (Library)server.Libraries["WORK"];
			File.WriteAllText(Path.Combine(work.Path, "cars.csv"), "make\nVW\n");

			LibraryMember member = (LibraryMember)work.Children["cars"];
			// FromDNA resolves a member's DNA to an object with the same path, parent library and
			// server. The server's own DNA resolves to the same instance.
			LibraryMember found = (LibraryMember)Base.FromDNA(member.DNA);
			Assert.Equal(member.FullPath, found.FullPath);
			Assert.Equal("WORK", ((Library)found.Parent).Name);
			Assert.Same(server, found.Server);
			Assert.Same(server, Base.FromDNA(server.DNA));
			Assert.Equal(work.Path, ((Library)Base.FromDNA(work.DNA)).Path);

			string file = Path.Combine(work.Path, "report.xml");
			File.WriteAllText(file, "<r/>");
			// The XML file is resolved through its DNA, whose type tag marks it as XML, and its
			// parent is the folder holding the work library.
			GARRETRA.EG.SDS.Model.File xml = (GARRETRA.EG.SDS.Model.File)Base.FromDNA(server.GetFileObject(file).DNA);
			Assert.Contains("<Type>GARRETRA_DF_XML</Type>", xml.DNA);
			Assert.Equal(work.Path, ((Folder)xml.Parent).FullPath);

			File.Delete(member.FullPath);
			// Once the file behind the DNA is deleted, resolving it fails with
			// SDSPathDoesNotExist. A stored-process DNA also raises SDSException, and a string
			// that is not DNA raises ArgumentException.
			SDSException missing = Assert.Throws<SDSException>(() => Base.FromDNA(member.DNA));
			Assert.Equal(eErrorCodes.SDSPathDoesNotExist, missing.ErrorCode);
			Assert.Throws<SDSException>(() => Base.FromDNA("<DNA><Type>GARRETRA_IE_STORED_PROCESS</Type><Name>sp</Name><Path>/F/sp</Path></DNA>"));
			Assert.Throws<ArgumentException>(() => Base.FromDNA("not a dna"));
		}

		/// <summary>
		/// Collects each item's Name in the collection's order, for comparing library lists.
		/// </summary>
		private static string[] Names(Collection items)
		{
			System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
			foreach (Base item in items)
			{
				names.Add(item.Name);
			}
			return names.ToArray();
		}
	}
}
