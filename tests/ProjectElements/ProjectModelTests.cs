/*
 * Tests the project model. A project of flows, data, code tasks, notes, logs, parameters and
 * decisions is built, then saved and reopened into a new collection. Opening must refuse files
 * that are not projects, adding must refuse duplicates, and deleting must take what belongs to an
 * element. Further tests cover run order by links, unique naming, parameter detection, file-kind
 * mapping and the drag-and-drop XML round trip. Each test gets a temporary folder for the files
 * the project points at. NewProject builds the starting point shared by the save and delete tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Services;
using GARRETRA.Shared;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.Shared.Parameters;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.ProjectElements
{
	public class ProjectModelTests : IDisposable
	{
		/// <summary>
		/// A new GUID per test instance keeps project and data files of different tests apart.
		/// </summary>
		private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "project-" + Guid.NewGuid().ToString("N"));

		public ProjectModelTests()
		{
			Directory.CreateDirectory(m_Folder);
		}

		public void Dispose()
		{
			Directory.Delete(m_Folder, true);
		}

		/// <summary>
		/// Returns the full path so tests can hand a real file to DecoderFactory.Create. Writing
		/// the same name again overwrites the file, which the bad-project loop relies on when it
		/// reuses "bad.egp".
		/// </summary>
		private string WriteFile(string name, string text)
		{
			string path = Path.Combine(m_Folder, name);
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>A project with a flow holding a data file linked into a program, and a note.</summary>
		private ProjectCollection NewProject(out ContainerElement flow, out Data data, out CodeTask program)
		{
			ProjectCollection project = new ProjectCollection();
			// The flow's ID is passed to every element below, placing them all in this one flow.
			flow = project.AddContainer(ContainerType.Pfd);
			data = new Data(DecoderFactory.Create(WriteFile("cars.csv", "make,price\nA,1\n")));
			project.AddData(data, false, flow.ID);
			// The code refers to &dsn, which the save test gives a value through the project
			// parameters.
			program = new CodeTask("Program", flow.ID) { SubmitString = "proc print data=&dsn; run;", Server = "Local" };
			// Making the data an input of the program is what the other tests later see as a
			// parent/child pair and as the single Link in the flow.
			program.AddInputData(data);
			project.AddElement(program);
			return project;
		}

		[Fact]
		public void ASavedProjectOpensWithTheSameElementsLinksTextAndLabels()
		{
			ContainerElement flow;
			Data data;
			CodeTask program;
			ProjectCollection project = NewProject(out flow, out data, out program);
			Note note = new Note(flow, "Note", flow.ID) { Text = "remember" };
			project.AddElement(note);
			project.RenameElement(program, "Report program");
			// Attaches the text as the program's run log. The test later checks that its "NOTE:
			// done" line survives the save.
			project.ApplyRunLog(program, "1 proc print; run;\nNOTE: done", false);
			project.Parameters.ParametersCollection.Add(new ParameterWrapper("dsn", "Data set", "cars") { Value = "work.cars" });
			Decision decision = new Decision(project) { Condition = "&n > 0" };
			// Tying the decision to the program lets the reopened project find it by element
			// through GetDecisionForElement.
			decision.AddElement(program);
			project.DecisionManager.Add(decision);
			// A ProjectBeingSaved handler writes an extra MainForm element into the saved XML. On
			// open, ProjectOpened is expected to hand it back under e.xNode.
			project.ProjectBeingSaved += (s, e) => e.xWriter.WriteElementString("MainForm", "active=" + data.ID);
			string file = Path.Combine(m_Folder, "demo.egp");
			// SaveAs is expected to return true, clear the dirty flag and take the label from the
			// file name without extension: "demo" from demo.egp.
			Assert.True(project.SaveAs(new SaveAsPath(new FileInfo(file)), null));
			Assert.False(project.IsDirty);
			Assert.Equal("demo", project.Label);

			ProjectCollection opened = new ProjectCollection();
			string mainFormPart = null;
			List<Element> announced = new List<Element>();
			opened.ProjectOpened += (s, e) => mainFormPart = e.xNode["MainForm"].InnerText;
			opened.ElementAdded += (s, e) => announced.Add(e.element);
			List<string> messages;
			// OpenProject returns the version it read. 4.3 is what a freshly saved project is
			// expected to report, and no messages are expected.
			Assert.Equal(4.3, opened.OpenProject(DecoderFactory.Create(file), out messages));

			Assert.Empty(messages);
			Assert.Equal("active=" + data.ID, mainFormPart);
			Assert.Equal(file, opened.Path);
			Assert.Equal(flow.ID, opened.ContainerList.Single().ID);
			Assert.Equal(flow.Label, opened.ContainerList[0].Label);
			// IDs are sorted on both sides, so only the set of elements is compared, not their
			// order. The next line checks that ElementAdded announced each opened element once.
			Assert.Equal(project.GetElementList().Select(e => e.ID).OrderBy(id => id), opened.GetElementList().Select(e => e.ID).OrderBy(id => id));
			Assert.Equal(opened.GetElementList().Count, announced.Count);
			CodeTask program2 = (CodeTask)opened.GetElement(program.ID);
			Assert.Equal("Report program", program2.Label);
			Assert.Equal(program.SubmitString, program2.SubmitString);
			Assert.Equal("Local", program2.Server);
			Assert.Equal(flow.ID, program2.Container);
			Assert.Equal(data.ID, ((Element)program2.InputData.Single()).ID);
			Assert.Equal(data.ID, program2.GetParents().Single().ID);
			Assert.Equal(program2, opened.GetChildren(opened.GetElement(data.ID)).Single());
			Assert.Equal(data.FileName, ((Data)opened.GetElement(data.ID)).FileName);
			Assert.Equal("remember", ((Note)opened.GetElement(note.ID)).Text);
			Assert.Contains("NOTE: done", ((Log)opened.GetLog(program2)).Text);
			// The parameter was added as "dsn" and is looked up as "DSN", so lookup is expected to
			// ignore case.
			Assert.Equal("work.cars", opened.Parameters.Parameter("DSN").Value);
			Assert.Equal("&n > 0", opened.DecisionManager.GetDecisionForElement(program2).Condition);
		}

		[Fact]
		public void OpeningRefusesWhatIsNoProjectAndSkipsUnknownItems()
		{
			List<string> messages;
			// A missing file raises FileNotFoundException. Existing files that are not XML, or
			// whose root is some other element, raise ElementException of type
			// OpenFileAsProjectFile.
			Assert.Throws<FileNotFoundException>(() => new ProjectCollection().OpenProject(DecoderFactory.Create(Path.Combine(m_Folder, "none.egp")), out messages));
			foreach (string text in new[] { "not xml at all", "<Other/>" })
			{
				string path = WriteFile("bad.egp", text);
				ElementException ex = Assert.Throws<ElementException>(() => new ProjectCollection().OpenProject(DecoderFactory.Create(path), out messages));
				Assert.Equal(ElementExceptionType.OpenFileAsProjectFile, ex.Type);
			}
			// A version 4.1 file containing an element type, Gadget, that the model does not know.
			// Opening is expected to report it in one message and keep the other two elements in
			// file order, f then n.
			string file = WriteFile("old.egp", "<JalraLinProject Version='4.1'><Elements>"
				+ "<Element Type='PFD' ID='f' Label='Flow' Container='' ContainerType='Pfd'/>"
				+ "<Element Type='Gadget' ID='g' Label='Gadget'/>"
				+ "<Element Type='Note' ID='n' Label='Hello' Container='f'><Text>hi</Text></Element>"
				+ "</Elements></JalraLinProject>");
			ProjectCollection project = new ProjectCollection();
			Assert.Equal(4.1, project.OpenProject(DecoderFactory.Create(file), out messages));
			Assert.Contains("Gadget", messages.Single());
			Assert.Equal(new[] { "f", "n" }, project.GetElementList().Select(e => e.ID));
			// A project root without a Version attribute opens with version 0.
			Assert.Equal(0, new ProjectCollection().OpenProject(DecoderFactory.Create(WriteFile("nov.egp", "<JalraLinProject/>")), out messages));
		}

		[Fact]
		public void AddingRefusesDuplicatesAndPlacesElementsInAFlow()
		{
			ProjectCollection project = new ProjectCollection();
			List<ProjectCollectionEventArgs> added = new List<ProjectCollectionEventArgs>();
			project.ElementAdded += (s, e) => added.Add(e);
			Note note = new Note(project, "Note", null);
			// The note has no container, so AddElement is expected to create a flow first.
			// ElementAdded then fires for the flow and then the note, and the note's Container is
			// the new flow's ID.
			project.AddElement(note);
			Assert.Equal(project.ContainerList.Single().ID, note.Container);
			Assert.Equal(new Element[] { project.ContainerList[0], note }, added.Select(e => e.element));
			Assert.True(added[1].UseAutoOpenSetting);
			// Adding the same note again is refused with AlreadyInProject.
			Assert.Equal(ElementExceptionType.AlreadyInProject, Assert.Throws<ElementException>(() => project.AddElement(note)).Type);

			DNADecoder code = DecoderFactory.Create(WriteFile("a.garretra", "data a; run;"));
			CodeTask first = new CodeTask(code, note.Container, project);
			// A code task built from a file takes the file's text and is not embedded.
			Assert.Equal("data a; run;", first.Text);
			Assert.False(first.Embedded);
			project.AddElement(first);
			// The second decoder is built from the first one's FULLNAME_PC, so both point at the
			// same file. The refusal carries the first task, so a caller can use it instead.
			ElementException twice = Assert.Throws<ElementException>(() => project.AddElement(new CodeTask(DecoderFactory.Create(code.GetProperty(DNADecoder.eProperties.FULLNAME_PC)), note.Container, project)));
			Assert.Equal(ElementExceptionType.SingleInstanceElementAlreadyExists, twice.Type);
			Assert.Same(first, twice.EGElement);
			// A missing code file fails already in the CodeTask constructor, before anything is
			// added.
			Assert.Throws<FileNotFoundException>(() => new CodeTask(DecoderFactory.Create(Path.Combine(m_Folder, "gone.garretra")), note.Container, project));

			string csv = WriteFile("d.csv", "x\n1\n");
			Data data = (Data)project.AddData(new Data(DecoderFactory.Create(csv)), false, note.Container);
			// A second Data for the same CSV raises ElementAlreadyExists, with the existing
			// element in EGElement.
			ElementException again = Assert.Throws<ElementException>(() => project.AddData(new Data(DecoderFactory.Create(csv)), false, note.Container));
			Assert.Equal(ElementExceptionType.ElementAlreadyExists, again.Type);
			Assert.Same(data, again.EGElement);
		}

		[Fact]
		public void DeletingTakesWhatBelongsToTheElementUnlessCancelled()
		{
			ContainerElement flow;
			Data data;
			CodeTask program;
			ProjectCollection project = NewProject(out flow, out data, out program);
			Log log = project.ApplyRunLog(program, "log", false);
			Element code = project.GetCode(program);
			Link link = project.GetLinks(flow.ID).Single();
			SortedList asked = null;
			bool cancel = true;
			// The handler takes its argument by ref. It records the list offered for deletion and
			// cancels while cancel is true.
			project.ElementToBeDeleted += delegate(object s, ref ProjectCollectionEventArgs e) { asked = e.ElementList; e.Cancel = cancel; };
			SortedList deleted = null;
			project.ElementsHaveBeenDeleted += (s, e) => deleted = e.ElementList;

			// A cancelled delete returns false and keeps the program. The offered list holds the
			// program, its log and its code, but not the link.
			Assert.False(project.DeleteItem(program));
			Assert.True(project.ContainsElement(program));
			Assert.Equal(new[] { program, log, code }.OrderBy(e => e.ID), asked.Values.Cast<Element>().OrderBy(e => e.ID));

			cancel = false;
			Assert.True(project.DeleteItem(program));
			// Once the delete goes ahead, ElementsHaveBeenDeleted also lists the link from the
			// data, so GetChildren(data) is empty afterwards.
			Assert.Equal(new Element[] { program, log, code, link }.OrderBy(e => e.ID), deleted.Values.Cast<Element>().OrderBy(e => e.ID));
			Assert.True(program.IsDisposed);
			Assert.Null(project.GetElement(log.ID));
			Assert.Empty(project.GetChildren(data));
			// A deleted task is disposed, and EndTask on it raises Missing.
			Assert.Equal(ElementExceptionType.Missing, Assert.Throws<ElementException>(() => program.EndTask()).Type);

			// Deleting the flow without a prompt removes everything it held, and the data element
			// is disposed with it.
			Assert.True(project.DeleteItemNoPrompt(flow));
			Assert.Empty(project.GetElementList());
			Assert.True(data.IsDisposed);
		}

		[Fact]
		public void RunsFollowTheLinksAndNamesStayUnique()
		{
			ProjectCollection project = new ProjectCollection();
			ContainerElement flow = project.AddContainer(ContainerType.Pfd);
			// The task created first takes "Program" and the next one takes "Program (2)". The
			// variable names first and second give the run order, not the creation order.
			CodeTask second = new CodeTask(project.GetDefaultTaskName(TaskType.Code), flow.ID);
			project.AddElement(second);
			CodeTask first = new CodeTask(project.GetDefaultTaskName(TaskType.Code), flow.ID);
			project.AddElement(first);
			project.AddLink(first, second);
			// The process list follows the link from first to second, not the order in which the
			// tasks were added.
			Assert.Equal(new IRunnable[] { first, second }, flow.GetProcessList().Select(p => p.Runnable));
			Assert.Equal(new[] { "Program", "Program (2)" }, new[] { second.Label, first.Label });
			// GetUniqueName skips labels already in use, so the next free one is "Program (3)".
			// One flow exists, so a new one is named "Process Flow (2)".
			Assert.Equal("Program (3)", project.GetUniqueName("Program"));
			Assert.Equal("Process Flow (2)", project.GetDefaultElementName(ElementType.ProcessFlow));
		}

		[Fact]
		public void CodeNamesTheParametersItUsesButDoesNotSet()
		{
			CodeTask program = new CodeTask("P", "f") { SubmitString = "%let a=1; data &a..&b; title \"&c &B\"; run;" };
			// &a is set by %let and so not listed. &B repeats &b apart from case and adds nothing,
			// leaving b and c.
			Assert.Equal(new[] { "b", "c" }, program.ParameterNames);
			Assert.True(program.HasParameters);
			ProjectCollection project = new ProjectCollection();
			project.Parameters.ParametersCollection.Add(new ParameterWrapper("B", "b?", "1") { Value = "two" });
			// The project parameter B is expected to become a leading "%let B=two;" in front of
			// the code.
			Assert.StartsWith("%let B=two;", Submitter.WithParameterValues(project, program.SubmitString));
		}

		[Theory]
		[InlineData("a.xlsx", OpenAs.OpenAsData, ExternalFileType.PROGRAM)]
		[InlineData("a.csv", OpenAs.OpenAsData, ExternalFileType.PLAINTEXT)]
		[InlineData("a.htm", OpenAs.HTML, ExternalFileType.HTML_DUMP)]
		[InlineData("a.egp", OpenAs.External, ExternalFileType.PLAINTEXT)]
		[InlineData("a.log", OpenAs.OpenAsOnDemandLog, ExternalFileType.PLAINTEXT)]
		[InlineData("a.garretra", OpenAs.Default, ExternalFileType.CODE)]
		[InlineData("a.pdf", OpenAs.File, ExternalFileType.PDF)]
		public void FilesOpenByTheirKind(string name, OpenAs openAs, ExternalFileType fileType)
		{
			DNADecoder decoder = DecoderFactory.Create(Path.Combine(m_Folder, name));
			Assert.Equal(openAs, ExternalFileFilters.DetermineOpenAs(decoder));
			Assert.Equal(fileType, ExternalFileFilters.GetImportFileType(decoder));
		}

		[Fact]
		public void ADraggedTaskCarriesItsIdentity()
		{
			Guid id = Guid.NewGuid();
			Guid read;
			bool wizard;
			string template;
			TaskDragDropUtils.GetInfoFromDragDropXML(TaskDragDropUtils.CreateDragDropXML(id, true, "T1"), out read, out wizard, out template);
			Assert.Equal(id, read);
			Assert.True(wizard);
			Assert.Equal("T1", template);
			// XML without the expected content gives Guid.Empty rather than an exception.
			TaskDragDropUtils.GetInfoFromDragDropXML("<Other/>", out read, out wizard, out template);
			Assert.Equal(Guid.Empty, read);
		}
	}
}
