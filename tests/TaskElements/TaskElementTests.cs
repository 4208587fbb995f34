/*
 * Tests task elements whose work happens outside the submitted code or that generate it: import,
 * export, mail, stored process generation, generated SQL and DATA steps, document and report
 * builders, and schedules. Each runs on a fresh in-memory project. Every test instance gets its
 * own temp folder, created in the constructor and deleted with its contents in Dispose, and
 * WriteFile and AddData put their input files there. The ServerModel collection keeps these tests
 * from running alongside other tests in that collection. That matters because the import test sets
 * up the local server's workspace and the add-in test swaps the static add-in registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Services;
using GARRETRA.EG.SDS.Model;
using GARRETRA.EG.Utilities.TaskScheduler;
using GARRETRA.Shared;
using GARRETRA.Shared.AddIns;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.Shared.Parameters;
using Xunit;
using File = System.IO.File;

namespace GARRETRA.EG.JalraLin.Tests.TaskElements
{
	[Collection("ServerModel")]
	public class TaskElementTests : IDisposable
	{
		private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "tasks-" + Guid.NewGuid().ToString("N"));

		public TaskElementTests()
		{
			Directory.CreateDirectory(m_Folder);
		}

		public void Dispose()
		{
			Directory.Delete(m_Folder, true);
		}

		private string WriteFile(string name, string text)
		{
			string path = Path.Combine(m_Folder, name);
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>
		/// The file name becomes the Data member, as the "cars" checks further down rely on.
		/// </summary>
		private Data AddData(ProjectCollection project, ContainerElement flow, string name)
		{
			Data data = new Data(DecoderFactory.Create(WriteFile(name + ".csv", "x\n1\n")));
			project.AddData(data, false, flow.ID);
			return data;
		}

		[Fact]
		public void ImportWritesTheFileAsCsvIntoTheLibraryAndKeepsOneOutput()
		{
			ProjectCollection project = new ProjectCollection();
			ContainerElement flow = project.AddContainer(ContainerType.Pfd);
			// The file name starts with a digit and contains a space. The content mixes a quoted
			// delimiter, a blank line and a row with more fields than the header.
			ExternalFile file = new ExternalFile(DecoderFactory.Create(WriteFile("2019 sales.txt", "a;b\n1;\"x;y\"\n\n2;3;4\n")), ExternalFileType.PLAINTEXT, project);
			project.AddFile(file, false, flow.ID);
			ImportTask task = new ImportTask(file, flow.ID, project);
			project.AddElement(task);
			// The delimiter is guessed from the content, and the member name comes from the file
			// name: "2019 sales" becomes "_2019_sales", with the space replaced and an underscore
			// put before the leading digit.
			Assert.Equal(';', task.Delimiter);
			Assert.Equal("_2019_sales", task.OutputMember);

			// An output library the server does not have makes PrepareRun throw.
			task.OutputLibrary = "NOSUCH";
			Assert.Throws<InvalidOperationException>(() => task.PrepareRun());

			// The server's workspace is set up so that WORK resolves to a folder; Disconnect in
			// finally releases it even when an assertion fails.
			Server server = (Server)new Broker().Root.Servers[task.Server];
			server.GARRETRAWorkspace();
			try
			{
				task.OutputLibrary = "work";
				task.PrepareRun();
				string target = Path.Combine(((Library)server.Libraries["WORK"]).Path, "_2019_sales.csv");
				// Expected result: the delimiter becomes a comma, "x;y" loses its quotes because
				// it holds no comma, the blank line is dropped, and shorter rows are padded with
				// empty fields to the widest row's three columns.
				Assert.Equal(new[] { "a,b,", "1,x;y,", "2,3,4" }, File.ReadAllLines(target));
				Assert.Contains("OUT=WORK._2019_sales", task.SubmitString);

				// A second run must reuse the existing output shortcut instead of adding another.
				task.PrepareRun();
				Assert.Single(task.OutputDataList);
				task.OutputMember = "renamed";
				// With GetNames off, the header line is read as data and the columns are named
				// VAR1 to VAR3. The rename points the same single shortcut at the new member.
				task.GetNames = false;
				task.PrepareRun();
				ShortCutToData output = (ShortCutToData)project.GetElement(task.OutputDataList.Cast<string>().Single());
				Assert.Equal("renamed", output.Member);
				Assert.Equal("VAR1,VAR2,VAR3", File.ReadAllLines(Path.Combine(Path.GetDirectoryName(target), "renamed.csv"))[0]);
			}
			finally
			{
				server.Disconnect();
			}

			// Once the source file is gone, PrepareRun reports it as FileNotFoundException.
			File.Delete(file.LocalFilePath);
			Assert.Throws<FileNotFoundException>(() => task.PrepareRun());
		}

		[Fact]
		public void CsvConversionQuotesSplitsAndPads()
		{
			// SplitLine drops the enclosing quotes and turns a doubled quote into one.
			Assert.Equal(new[] { "a", "b;c", "d\"e" }, ImportTask.SplitLine("a;\"b;c\";\"d\"\"e\"", ';'));
			// With the header flag false, ToCsv adds VAR names, quotes a field that holds a comma,
			// and pads the short row "2" to two fields.
			Assert.Equal(new[] { "VAR1,VAR2", "1,\"x,y\"", "2," }, ImportTask.ToCsv(new[] { "1\tx,y", "2" }, '\t', false));
			// The candidate seen most often wins, here two tabs against one comma. A line with no
			// candidate falls back to a comma.
			Assert.Equal('\t', ImportTask.GuessDelimiter("a\tb\tc,d"));
			Assert.Equal(',', ImportTask.GuessDelimiter("single"));
		}

		[Fact]
		public void ExportWritesTheSourceAndRespectsOverwriteAndDeletion()
		{
			ProjectCollection project = new ProjectCollection();
			ContainerElement flow = project.AddContainer(ContainerType.Pfd);
			Note note = new Note(flow, "Memo", flow.ID) { Text = "hello" };
			project.AddElement(note);
			ExportTask task = new ExportTask(note, flow.ID, project);
			project.AddElement(task);
			// The default file name is the source label plus ".txt".
			Assert.Equal("Memo.txt", task.DefaultFileName);
			// Without a destination the recipe cannot be built.
			Assert.Throws<InvalidOperationException>(() => task.SetupJobRecipe(project));

			task.DestinationPath = Path.Combine(m_Folder, "out", "memo.txt");
			task.SetupJobRecipe(project);
			Assert.Contains(task.DestinationPath, task.SubmitString);
			// Building the recipe also links the source to the task in the flow.
			Assert.Contains(project.GetLinks(flow.ID), l => l.FromID == note.ID && l.ToID == task.ID);
			task.PrepareRun();
			Assert.Equal("hello", File.ReadAllText(task.DestinationPath));

			// With Overwrite off, the file from the previous run makes PrepareRun throw
			// IOException. After the source is deleted, the failure becomes
			// InvalidOperationException instead.
			task.Overwrite = false;
			Assert.Throws<IOException>(() => task.PrepareRun());
			project.DeleteItemNoPrompt(note);
			Assert.Throws<InvalidOperationException>(() => task.PrepareRun());
		}

		[Fact]
		public void AFailingLocalStepIsLoggedAsAnErrorAndSubmitsNoJob()
		{
			ProjectCollection project = new ProjectCollection();
			ContainerElement flow = project.AddContainer(ContainerType.Pfd);
			Note note = new Note(flow, "Memo", flow.ID) { Text = "hello" };
			project.AddElement(note);
			SendToTask task = new SendToTask(note, flow.ID, project);
			project.AddElement(task);
			// A mail task needs at least one recipient before its recipe can be built.
			Assert.Throws<InvalidOperationException>(() => task.SetupJobRecipe(project));
			task.To = "a@example.com; b@example.com";
			task.SetupJobRecipe(project);
			// Split separates the recipient list on the semicolon, giving two entries.
			Assert.Equal(2, SendToTask.Split(task.To).Count);

			// The mail task's local step fails here. Submit therefore returns no job and instead
			// flags the task and writes a log that starts with "ERROR:".
			var jobs = Submitter.Submit(new List<ProcessObject> { new ProcessObject(task, project) }, project, false);

			Assert.Empty(jobs);
			Assert.True(task.HasError);
			Assert.StartsWith("ERROR:", ((Log)project.GetLog(task)).Text);
		}

		[Fact]
		public void StoredProcessCodeFollowsRunOrderAndFlagsItemsItCannotCarry()
		{
			ProjectCollection project = new ProjectCollection();
			ContainerElement flow = project.AddContainer(ContainerType.Pfd);
			Data cars = AddData(project, flow, "cars");
			project.Parameters.ParametersCollection.Add(new ParameterWrapper("year", "Year", "2020"));
			CodeTask first = new CodeTask("First", flow.ID) { SubmitString = "data a; set cars; where y=&year; run;" };
			first.AddInputData(cars);
			CodeTask second = new CodeTask("Second", flow.ID) { SubmitString = "proc print data=cars; run;" };
			second.AddInputData(cars);
			project.AddElement(first);
			project.AddElement(second);
			ExportTask export = new ExportTask(cars, flow.ID, project);
			project.AddElement(export);

			// The tasks are passed in run order. Generation returns false because the export task
			// cannot be carried. Even so, the two code tasks keep their order, cars is listed once
			// as input although both read it, and the &year reference pulls in the project
			// parameter year.
			StoredProcessFromFlowGenerator generator = new StoredProcessFromFlowGenerator(project,
				new[] { first, second, (IRunnable)export }.Select(r => new ProcessObject(r, project)).ToArray());
			Assert.False(generator.GenerateStoredProcessCode());
			Assert.True(generator.Code.IndexOf("data a;") < generator.Code.IndexOf("proc print"));
			Assert.Single(generator.InputDataCollection);
			Assert.Equal("year", generator.Parameters.Single().Name);

			// A single code task with nothing it cannot carry generates successfully.
			Assert.True(new StoredProcessFromFlowGenerator(project, second).GenerateStoredProcessCode());
		}

		[Fact]
		public void GeneratedCodeFollowsTheSettings()
		{
			ProjectCollection project = new ProjectCollection();
			ContainerElement flow = project.AddContainer(ContainerType.Pfd);
			Data a = AddData(project, flow, "a");
			Data b = AddData(project, flow, "b");
			SimpleQuery filter = new SimpleQuery(a, flow.ID, project) { OutputTable = "WORK.F" };
			// Without a filter, no WHERE clause is written.
			Assert.DoesNotContain("WHERE", filter.SubmitString);
			filter.Filter = " x > 1 ";
			filter.Sort = "x";
			// The filter is trimmed, and the table is referred to by its member name.
			Assert.Contains("CREATE TABLE WORK.F AS SELECT * FROM a WHERE x > 1 ORDER BY x;", filter.SubmitString);

			AppendTask append = new AppendTask(b, flow.ID, project);
			project.AddElement(append);
			// SetInputs replaces the task's inputs, and the SET statement lists them in the order
			// given.
			GeneratedCodeTask.SetInputs(append, new List<Element> { a, b });
			Assert.Contains("SET a b;", append.SubmitString);

			// The host is stored as a decoder property. The slice picks up the cube and writes
			// both the host and the cube name into its query.
			DNADecoder decoder = new DNADecoder(DNADecoder.eTypes.GARRETRA_DS_CUBE, "Sales", 1);
			decoder.SetProperty(DNADecoder.eProperties.HOST, "olap1");
			Cube cube = new Cube("Sales", decoder, string.Empty, flow.ID);
			project.AddElement(cube);
			CubeTask slice = new CubeTask(cube, flow.ID, project);
			Assert.Same(cube, slice.Cube);
			Assert.Contains("HOST=\"olap1\"", slice.SubmitString);
			Assert.Contains("FROM [Sales]", slice.SubmitString);
		}

		[Fact]
		public void DocumentBuildsFromItsItemsAndRollsBackToACopy()
		{
			ProjectCollection project = new ProjectCollection();
			ContainerElement flow = project.AddContainer(ContainerType.Pfd);
			Note note = new Note(flow, "Memo", flow.ID) { Text = "a < b" };
			Note gone = new Note(flow, "Gone", flow.ID) { Text = "old" };
			project.AddElement(note);
			project.AddElement(gone);
			DocBuilderElement document = new DocBuilderElement("Doc", flow.ID) { Title = "Weekly" };
			document.ItemIDs.AddRange(new[] { note.ID, gone.ID });
			project.AddElement(document);
			Assert.Contains(note, DocBuilderElement.GetCandidates(project));

			// The clone taken before the edits is what Rollback restores title and item list from.
			DocBuilderElement copy = (DocBuilderElement)document.Clone();
			document.Title = "Changed";
			document.ItemIDs.Remove(gone.ID);
			document.Rollback(copy);
			Assert.Equal("Weekly", document.Title);
			Assert.Equal(2, document.ItemIDs.Count);

			// After the item is deleted, the document is rebuilt: the title becomes an h1, note
			// text is HTML-escaped, and the missing item is left out even though its ID is still
			// listed.
			project.DeleteItemNoPrompt(gone);
			document.OnReloadView(EventArgs.Empty);
			string html = File.ReadAllText(document.LocalFilePath);
			Assert.Contains("<h1>Weekly</h1>", html);
			Assert.Contains("a &lt; b", html);
			Assert.DoesNotContain("Gone", html);
		}

		[Fact]
		public void TaskSettingsSurviveSavingAndOpeningTheProject()
		{
			ProjectCollection project = new ProjectCollection();
			ContainerElement flow = project.AddContainer(ContainerType.Pfd);
			Data data = AddData(project, flow, "cars");
			Note note = new Note(flow, "Memo", flow.ID) { Text = "t" };
			project.AddElement(note);
			project.AddElement(new SendToTask(note, flow.ID, project) { To = "a@b.c", Subject = "S" });
			project.AddElement(new ExportTask(note, flow.ID, project) { DestinationPath = "/tmp/x.txt", Overwrite = false });
			project.AddElement(new SimpleQuery(data, flow.ID, project) { Filter = "x=1", OutputTable = "WORK.Q" });
			ReportBuilderElement report = new ReportBuilderElement("Report", flow.ID, true) { StyleReference = "Plain", Header = "H" };
			report.AddText("Intro");
			report.RemoveAllPageBreaks();
			DocBuilderElement document = new DocBuilderElement("Doc", flow.ID) { Title = "T" };
			document.ItemIDs.Add(note.ID);
			project.AddElement(report);
			project.AddElement(document);
			string path = Path.Combine(m_Folder, "p.egp");
			// The saved file is opened into a new ProjectCollection, so every value checked below
			// must have been written by the element itself. Links to the source are restored too,
			// as the mail task's Source label shows.
			project.SaveAs(new SaveAsPath(new FileInfo(path)), null);

			ProjectCollection opened = new ProjectCollection();
			List<string> messages;
			opened.OpenProject(DecoderFactory.Create(path), out messages);
			IList<Element> all = opened.GetElementList();
			SendToTask mail = all.OfType<SendToTask>().Single();
			Assert.Equal("a@b.c", mail.To);
			Assert.Equal("Memo", mail.Source.Label);
			ExportTask export = all.OfType<ExportTask>().Single();
			Assert.False(export.Overwrite);
			Assert.Equal("/tmp/x.txt", export.DestinationPath);
			SimpleQuery query = all.OfType<SimpleQuery>().Single();
			Assert.Equal("WORK.Q", query.OutputTable);
			Assert.Equal("x=1", query.Filter);
			Assert.Equal("cars", ((Data)query.InputData.Single()).Member);
			ReportBuilderElement reopened = all.OfType<ReportBuilderElement>().Single();
			Assert.True(reopened.IsSnapshot);
			Assert.Equal("H", reopened.Header);
			// The page break removed before saving must stay removed after reopening.
			Assert.False(reopened.Items.Single().PageBreak);
			Assert.Equal("Intro", reopened.Items.Single().Text);
			Assert.Equal(new List<string> { note.ID }, all.OfType<DocBuilderElement>().Single().ItemIDs);
		}

		[Fact]
		public void TasksOfMissingAddInsCannotBeMade()
		{
			// The static registry is replaced by one built without a path and restored in finally,
			// so tests that run later see the original.
			AddInRegistry old = ProjectCollection.AddInReg;
			string error;
			ProjectCollection.AddInReg = AddInRegistry.ConstructAddInRegistry(ApplicationName.ENTERPRISE_GUIDE, null, out error);
			try
			{
				// An unknown add-in ID fails with the FailedToLoad error type.
				AddInException ex = Assert.Throws<AddInException>(() => new EGTask(Guid.NewGuid(), string.Empty, new ProjectCollection(), false));
				Assert.Equal(ErrorType.FailedToLoad, ex.Type);
			}
			finally
			{
				ProjectCollection.AddInReg = old;
			}
		}

		[Fact]
		public void ScheduleNeedsASavedProjectAndCleanUpRemovesTaskElementAndEmptyContainer()
		{
			ProjectCollection project = new ProjectCollection();
			ContainerElement flow = project.AddContainer(ContainerType.Pfd);
			ContainerElement schedules = project.AddContainer(ContainerType.SCHEDULES);
			ScheduleElement schedule = new ScheduleElement("Nightly", flow, project) { Container = schedules.ID };
			// Opening a schedule for a project that has never been saved throws.
			Assert.Throws<ElementException>(() => schedule.OpenNew(IntPtr.Zero));

			string path = Path.Combine(m_Folder, "p.egp");
			project.SaveAs(new SaveAsPath(new FileInfo(path)), null);
			// Once the project is saved, the arguments name the flow by its label in quotes.
			Assert.Contains("/flow \"" + flow.Label + "\"", schedule.Arguments);
			// The Windows task is created directly, with no trigger, so the element finds it in
			// the scheduler but does not count it as scheduled.
			Scheduler.CreateTask(schedule.TaskName, "JalraLin.exe", schedule.Arguments);
			project.AddElement(schedule);
			Assert.True(schedule.IsInScheduler);
			Assert.False(schedule.IsScheduled);

			// CleanUp with both flags removes the scheduler task and the element, and also the
			// schedules container it leaves empty, while the flow stays.
			schedule.CleanUp(true, true);
			Assert.False(schedule.IsInScheduler);
			Assert.False(project.ContainsElement(schedule));
			Assert.Null(project.GetElement(schedules.ID));
			Assert.NotNull(project.GetElement(flow.ID));
		}
	}
}
