using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.Options;
using GARRETRA.EG.ProjectElements.Services;
using GARRETRA.EG.Utilities;
using GARRETRA.Shared;
using GARRETRA.Shared.AddIns;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.SharedImages;
using log4net;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// The open project: its containers (process flows), its elements and the links between them, its
	/// parameters, conditions and project log, and its file. Events are raised on the thread that changed it.
	/// </summary>
	public class ProjectCollection : Element
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(ProjectCollection));

		/// <summary>The version written into project files.</summary>
		public const double FileVersion = 4.3;

		private const string RootTag = "JalraLinProject";
		private const string ElementsTag = "Elements";
		private const string ElementTag = "Element";

		/// <summary>
		/// Containers are kept only in m_Containers, other elements only in m_Elements, and both
		/// are in m_ByID. The project log is in none of them.
		/// </summary>
		private readonly List<ContainerElement> m_Containers = new List<ContainerElement>();
		private readonly List<Element> m_Elements = new List<Element>();
		private readonly Dictionary<string, Element> m_ByID = new Dictionary<string, Element>();
		private readonly DecisionManager m_DecisionManager;
		private readonly ProjectParameters m_Parameters = new ProjectParameters();
		private readonly Log m_ProjectLog;

		#region Delegates and events

		/// <summary>An element was added.</summary>
		public delegate void ElementAddedHandler(object sender, ProjectCollectionEventArgs ea);

		/// <summary>An element (or several) was removed.</summary>
		public delegate void ElementRemovedHandler(object sender, ProjectCollectionEventArgs ea);

		/// <summary>An element was renamed.</summary>
		public delegate void ElementRenamedHandler(object sender, ProjectCollectionEventArgs ea);

		/// <summary>Elements are about to be deleted; a handler may set Cancel.</summary>
		public delegate void ElementToBeDeletedHandler(object sender, ref ProjectCollectionEventArgs ea);

		/// <summary>The project is being written; handlers add their part through xWriter.</summary>
		public delegate void ProjectBeingSavedHandler(object sender, ProjectCollectionEventArgs ea);

		/// <summary>The project was read; handlers read their part from xNode.</summary>
		public delegate void ProjectOpenedHandler(object sender, ProjectCollectionEventArgs ea);

		/// <summary>Something was dropped on the project.</summary>
		public delegate void ObjectDroppedHandler(object sender, ProjectCollectionEventArgs ea);

		/// <summary>A general project event about an element.</summary>
		public delegate void ProjectCollectionEventHandler(object sender, ProjectCollectionEventArgs ea);

		/// <summary>The property sheet of an element is asked for.</summary>
		public delegate void ShowPropertySheetEventHandler(object sender, ProjectCollectionEventArgs ea);

		/// <summary>Raised after an element was added (also for each element read by OpenProject).</summary>
		public event ElementAddedHandler ElementAdded;

		/// <summary>Raised for each element removed.</summary>
		public event ElementRemovedHandler ElementDeleted;

		/// <summary>Raised once after a deletion, with every removed element (links too) in ElementList.</summary>
		public event ElementRemovedHandler ElementsHaveBeenDeleted;

		/// <summary>Raised after an element was renamed.</summary>
		public event ElementRenamedHandler ElementRenamed;

		/// <summary>Raised before elements are deleted by DeleteItem; ElementList holds them.</summary>
		public event ElementToBeDeletedHandler ElementToBeDeleted;

		/// <summary>Raised while the project file is written, inside its root node.</summary>
		public event ProjectBeingSavedHandler ProjectBeingSaved;

		/// <summary>Raised after a project file was read; xNode is its root node.</summary>
		public event ProjectOpenedHandler ProjectOpened;

		/// <summary>Raised when an object is dropped on the project (DropObject).</summary>
		public event ObjectDroppedHandler ObjectDropped;

		/// <summary>Raised when the view of an element should be opened.</summary>
		public event ProjectCollectionEventHandler OpenElementView;

		/// <summary>Raised when the views of an element must show it again (e.g. a new log after a run).</summary>
		public event ProjectCollectionEventHandler UpdateElementView;

		/// <summary>Raised before a run to resolve the parameters of the elements in ElementList; a handler may set Cancel.</summary>
		public event ProjectCollectionEventHandler PromptForParameters;

		/// <summary>Raised when the project has a message for the user.</summary>
		public event MessageBoxTextEventHandler MessageDialog;

		/// <summary>Raised when the property sheet of an element is asked for (FireShowPropertySheet).</summary>
		public event ShowPropertySheetEventHandler ShowPropertySheet;

		/// <summary>Raised when the project's parameters or their users changed.</summary>
		public event EventHandler ParametersModified;

		#endregion

		/// <summary>Creates a new, empty project.</summary>
		public ProjectCollection() : base("Project", string.Empty)
		{
			m_DecisionManager = new DecisionManager(this);
			m_ProjectLog = new Log(Log.ProjectLogLabel, null, true) { Project = this };
		}

		#region Properties

		/// <summary>The application options the elements read.</summary>
		public static EGOptions AppOptions { get; set; }

		/// <summary>The registry of the add-in tasks.</summary>
		public static AddInRegistry AddInReg { get; set; }

		/// <summary>The project itself.</summary>
		public override ElementType Type => ElementType.ROOT;

		/// <summary>The project image.</summary>
		protected override Images.IMAGEID IconID => Images.IMAGEID.GARRETRA_16X16_PROJECT;

		/// <summary>Where the project file is; null until it is opened or saved.</summary>
		public DNADecoder Decoder { get; private set; }

		/// <summary>The full path of the project file; null until it is opened or saved.</summary>
		public string Path { get; private set; }

		/// <summary>The extension of project files, without the dot.</summary>
		public string DefaultExtension => "egp";

		/// <summary>The file name proposed when the project is first saved.</summary>
		public string DefaultFileName => Label + "." + DefaultExtension;

		/// <summary>True when the project changed since it was opened or saved (its items mark their changes).</summary>
		public bool IsDirty { get; internal set; }

		/// <summary>True when the project file is on this machine's file system.</summary>
		public bool IsLocal => Path != null && !Path.StartsWith(@"\\", StringComparison.Ordinal);

		/// <summary>True when the project file cannot be written.</summary>
		public bool IsReadOnly => Path != null && File.Exists(Path) && (File.GetAttributes(Path) & FileAttributes.ReadOnly) != 0;

		/// <summary>True when the opened file names servers that this machine does not know.</summary>
		public bool HasMetaDataMismatch { get; private set; }

		/// <summary>The containers (process flows) of the project, in order.</summary>
		public List<ContainerElement> ContainerList => m_Containers;

		/// <summary>The conditions of the project.</summary>
		public DecisionManager DecisionManager => m_DecisionManager;

		/// <summary>The parameters (prompts) of the project.</summary>
		public ProjectParameters Parameters => m_Parameters;

		/// <summary>The project log: the log of every run, while it is enabled.</summary>
		public Log ProjectLog => m_ProjectLog;

		/// <summary>True when runs are recorded in the project log.</summary>
		public bool ProjectLogEnabled => m_ProjectLog.Enabled;

		/// <summary>True when the project holds code that can be exported.</summary>
		public bool CanExportAllCodeInProject => m_Elements.Exists(IsExportableCode);

		#endregion

		#region Queries

		/// <summary>The element with the given ID (the project, a container, an element, the project log), or null.</summary>
		public Element GetElement(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}
			if (id == ID)
			{
				return this;
			}
			Element element;
			// The project log is not in the ID index, so it is looked up by its own ID here.
			return id == m_ProjectLog.ID ? m_ProjectLog : m_ByID.TryGetValue(id, out element) ? element : null;
		}

		/// <summary>True when the element is in the project.</summary>
		public bool ContainsElement(Element element)
		{
			Element known;
			// An element only counts when it is the same instance the index holds, not just one
			// with an equal ID.
			return element != null && m_ByID.TryGetValue(element.ID, out known) && ReferenceEquals(known, element);
		}

		/// <summary>Every container and element of the project (links excluded).</summary>
		public IList<Element> GetElementList()
		{
			return m_Containers.Cast<Element>().Concat(m_Elements.Where(e => !(e is Link))).ToList();
		}

		/// <summary>The elements held by the container with the given ID (links excluded).</summary>
		public IList<Element> GetAllElementsInContainer(string containerID)
		{
			return m_Elements.FindAll(e => e.Container == containerID && !(e is Link));
		}

		/// <summary>The elements of the given kind (ShortCutToData: the shortcuts to data).</summary>
		public IList<Element> GetAllElementsOfType(ElementType type)
		{
			return GetElementList().Where(e => e.Type == type || (type == ElementType.ShortCutToData && e is ShortCutToData)).ToList();
		}

		/// <summary>The links of the container with the given ID (null: of every container).</summary>
		public IList<Link> GetLinks(string containerID)
		{
			return m_Elements.OfType<Link>().Where(l => containerID == null || l.Container == containerID).ToList();
		}

		/// <summary>What the element produced (code, log, results, output data), then what it is linked to.</summary>
		public IList<Element> GetChildren(Element element)
		{
			if (element == null)
			{
				return new List<Element>();
			}
			IEnumerable<Element> produced = m_Elements.Where(e => e.ParentID == element.ID && !(e is Link));
			IEnumerable<Element> linked = GetLinks(null).Where(l => l.FromID == element.ID).Select(l => GetElement(l.ToID));
			// An element both produced by and linked from the given one appears once. Links to
			// missing elements are dropped.
			return produced.Concat(linked).Where(e => e != null).Distinct().ToList();
		}

		/// <summary>The producer of the element, then the elements linked into it.</summary>
		internal IList<Element> GetParentsOf(Element element)
		{
			IEnumerable<Element> linked = GetLinks(null).Where(l => l.ToID == element.ID).Select(l => GetElement(l.FromID));
			return new[] { element.GetParent() }.Concat(linked).Where(e => e != null).Distinct().ToList();
		}

		/// <summary>The log of the last run of the element, or null.</summary>
		public Element GetLog(IRunnable runnable)
		{
			return FindChild(runnable, e => e is Log && !((Log)e).IsDecisionLog);
		}

		/// <summary>The log of the condition evaluated before the last run of the element, or null.</summary>
		public Element GetConditionalLog(IRunnable runnable)
		{
			return FindChild(runnable, e => e is Log && ((Log)e).IsDecisionLog);
		}

		/// <summary>The code the task submits, as a Code element (made on first use).</summary>
		public Element GetCode(SubmitableElement task)
		{
			Element code = FindChild(task, e => e is Code);
			// A Code element is made only for a task in the project. Otherwise this returns null.
			if (code == null && ContainsElement(task))
			{
				code = new Code(task);
				AddElement(code, false);
			}
			return code;
		}

		/// <summary>The outputs (results, logs, data) of a stored process.</summary>
		public IList<Element> GetStoredProcessChildren(StoredProcess storedProcess)
		{
			return GetChildren(storedProcess);
		}

		/// <summary>The elements a task can take as input (data, shortcuts to data, information maps).</summary>
		public List<ITaskInput> GetAvailableInput()
		{
			return m_Elements.Where(e => e is Data || e is ShortCutToData || e is InformationMap).Cast<ITaskInput>().ToList();
		}

		/// <summary>The data sets of the project that live in the temporary (WORK) library.</summary>
		public IList<Data> GetTemporaryDataList()
		{
			return m_Elements.OfType<Data>().Where(d => d.IsTemporary).ToList();
		}

		/// <summary>The first container of the given kind, or null.</summary>
		public ContainerElement GetDefaultContainer(ContainerType type)
		{
			return m_Containers.Find(c => c.TypeOfContainer == type);
		}

		/// <summary>The process flow named "Autoexec", which runs when the project opens, or null.</summary>
		public ContainerElement GetAutoexecProcessFlow()
		{
			return m_Containers.Find(c => c is PFD && string.Equals(c.Label.Trim(), "Autoexec", StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>True when the container holds code that can be exported.</summary>
		public bool CanExportAllCodeInContainer(string containerID)
		{
			return GetAllElementsInContainer(containerID).Any(IsExportableCode);
		}

		/// <summary>True when both decoders name the same file or server object.</summary>
		public bool CompareDecoderFullPaths(DNADecoder first, DNADecoder second)
		{
			return first != null && second != null
				&& string.Equals(DecoderFactory.GetFullPath(first), DecoderFactory.GetFullPath(second), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// True when data may be copied onto the given library member: false while a task of the project
		/// that writes that data is running.
		/// </summary>
		public bool CloseOutputDataAtThisLocation(ISASTaskDataDescriptor descriptor)
		{
			return descriptor != null && !m_Elements.OfType<Data>().Any(d => d.IsAt(descriptor.Server, descriptor.Library, descriptor.Member)
				&& d.GetParent() is SubmitableElement && ((SubmitableElement)d.GetParent()).IsRunning);
		}

		#endregion

		#region Names

		/// <summary>A label no element has: the given one, or the given one followed by " (n)".</summary>
		public string GetUniqueName(string label)
		{
			string baseLabel = string.IsNullOrEmpty(label) ? "Item" : label;
			// Labels are compared ignoring case in the current culture. Container labels count,
			// link labels do not.
			HashSet<string> used = new HashSet<string>(GetElementList().Select(e => e.Label), StringComparer.CurrentCultureIgnoreCase);
			string candidate = baseLabel;
			// Numbering starts at 2: "Program", then "Program (2)", "Program (3)".
			for (int i = 2; used.Contains(candidate); i++)
			{
				candidate = string.Format(CultureInfo.CurrentCulture, "{0} ({1})", baseLabel, i);
			}
			return candidate;
		}

		/// <summary>A new unique label for an element of the given kind.</summary>
		public string GetDefaultElementName(ElementType type)
		{
			switch (type)
			{
				case ElementType.StoredProcess: return GetUniqueName("Stored Process");
				case ElementType.ProcessFlow: return GetUniqueName("Process Flow");
				case ElementType.Code: return GetUniqueName("Program");
				case ElementType.ODSResult: return GetUniqueName("Result");
				case ElementType.ORDEREDLIST: return GetUniqueName("Ordered List");
				case ElementType.SCHEDULE: return GetUniqueName("Schedule");
				default: return GetUniqueName(type.ToString());
			}
		}

		/// <summary>A new unique label for a task of the given kind.</summary>
		public string GetDefaultTaskName(TaskType type)
		{
			switch (type)
			{
				case TaskType.Code: return GetUniqueName("Program");
				case TaskType.QUERY: return GetUniqueName("Query Builder");
				case TaskType.SIMPLEQUERY: return GetUniqueName("Filter and Sort");
				case TaskType.APPEND: return GetUniqueName("Append Table");
				case TaskType.Export: return GetUniqueName("Export");
				case TaskType.SENDTOTASK: return GetUniqueName("Send To");
				case TaskType.PUBLISH: return GetUniqueName("Publish");
				default: return GetUniqueName("Task");
			}
		}

		/// <summary>A new unique label for a schedule of the given project or flow.</summary>
		public string GetDefaultScheduleName(Element element)
		{
			return GetUniqueName(string.Format(CultureInfo.CurrentCulture, "Schedule for {0}", (element ?? this).Label));
		}

		#endregion

		#region Add, rename, delete

		/// <summary>Adds a new container of the given kind, with a unique label, and returns it.</summary>
		public ContainerElement AddContainer(ContainerType type)
		{
			ContainerElement container;
			if (type == ContainerType.Pfd || type == ContainerType.ProcessFlowConcurrent)
			{
				container = new PFD(type, GetDefaultElementName(ElementType.ProcessFlow));
			}
			else
			{
				container = new ContainerElement(type, GetUniqueName(type == ContainerType.SCHEDULES ? "Schedules" : "Project Items"));
			}
			AddElement(container);
			return container;
		}

		/// <summary>
		/// Adds an element. One without a container goes to its producer's container, else into the first
		/// process flow (made when there is none). A task's input data are linked into it.
		/// </summary>
		/// <exception cref="ElementException">The element (or the program file of a code task) is already in the project.</exception>
		public void AddElement(Element element)
		{
			AddElement(element, true);
		}

		/// <summary>Adds a data set to the given container and returns it; its view is opened when asked.</summary>
		/// <exception cref="ElementException">The same data is already in the project (EGElement is that one):
		/// DataPathInUse for new data, else ElementAlreadyExists.</exception>
		public Element AddData(Data data, bool fireOpenEvent, string containerID)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			ThrowIfExisting(m_Elements.Find(e => e is Data && e != data && ((Data)e).IsSameData(data)), data.IsNewData ? ElementExceptionType.DataPathInUse : ElementExceptionType.ElementAlreadyExists);
			return AddTo(data, containerID, fireOpenEvent);
		}

		/// <summary>Adds a file to the given container and returns it; its view is opened when asked.</summary>
		/// <exception cref="ElementException">The same file is already in the project (AlreadyInProject, EGElement is that one).</exception>
		public Element AddFile(ExternalFile file, bool fireOpenEvent, string containerID)
		{
			if (file == null)
			{
				throw new ArgumentNullException("file");
			}
			ThrowIfExisting(m_Elements.Find(e => e is ExternalFile && CompareDecoderFullPaths(((ExternalFile)e).Decoder, file.Decoder)), ElementExceptionType.AlreadyInProject);
			return AddTo(file, containerID, fireOpenEvent);
		}

		/// <summary>Adds a data set registered in the metadata folders, read through the given server, and returns it.</summary>
		/// <exception cref="ElementException">The same data set is already in the project (ElementAlreadyExists).</exception>
		public OMData AddOMData(DNADecoder decoder, string containerID, string serverName, bool fireOpenEvent)
		{
			OMData data = new OMData(decoder, serverName, containerID);
			ThrowIfExisting(m_Elements.Find(e => e is OMData && ((OMData)e).IsSameData(data)), ElementExceptionType.ElementAlreadyExists);
			return (OMData)AddTo(data, containerID, fireOpenEvent);
		}

		/// <summary>Adds an information map (once per project) and a shortcut to it in the given container; returns the shortcut.</summary>
		/// <exception cref="ElementException">The container already has a shortcut to that map (AlreadyInContainer).</exception>
		public ShortCutToInfoMap AddInformationMap(InformationMap infoMap, string containerID)
		{
			if (infoMap == null)
			{
				throw new ArgumentNullException("infoMap");
			}
			// Maps are matched by Name. A second map with a known name reuses the one already in
			// the project, and only a second shortcut in the same container is refused.
			InformationMap known = m_Elements.OfType<InformationMap>().FirstOrDefault(m => m.Name == infoMap.Name) ?? infoMap;
			ThrowIfExisting(m_Elements.Find(e => e is ShortCutToInfoMap && e.Container == containerID && ((ShortCutToInfoMap)e).ReferenceID == known.ID),
				ElementExceptionType.AlreadyInContainer);
			if (!ContainsElement(known))
			{
				AddElement(known, false);
			}
			ShortCutToInfoMap shortcut = new ShortCutToInfoMap(known, containerID);
			AddElement(shortcut);
			return shortcut;
		}

		/// <summary>Links one element into another (e.g. data into the task that reads it) and returns the link.</summary>
		public Link AddLink(Element from, Element to)
		{
			if (from == null || to == null)
			{
				throw new ArgumentNullException(from == null ? "from" : "to");
			}
			// At most one link exists per source and target pair, and an existing one is returned.
			Link link = GetLinks(null).FirstOrDefault(l => l.FromID == from.ID && l.ToID == to.ID);
			if (link == null)
			{
				// A link belongs to the container of its target.
				link = new Link(from.ID, to.ID, to.Container);
				AddElement(link, false);
			}
			return link;
		}

		/// <summary>Links a task's input data into it again after its inputs changed (links to former inputs are removed).</summary>
		public void UpdateShortcutAssociations(Element element)
		{
			SubmitableElement task = element as SubmitableElement;
			if (task == null || !ContainsElement(task))
			{
				return;
			}
			// Only links whose source is no longer an input go. They are removed without events,
			// and existing links to current inputs are kept.
			List<Element> stale = GetLinks(null).Where(l => l.ToID == task.ID && !task.InputIDs.Contains(l.FromID)).Cast<Element>().ToList();
			if (stale.Count > 0)
			{
				RemoveElements(stale, false);
			}
			LinkInputs(task);
			task.OnUpdateView(EventArgs.Empty);
		}

		/// <summary>Gives an element a new label and raises ElementRenamed.</summary>
		/// <exception cref="ArgumentException">The label is empty.</exception>
		public void RenameElement(Element element, string newLabel)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			if (string.IsNullOrWhiteSpace(newLabel))
			{
				throw new ArgumentException("A label cannot be empty.", "newLabel");
			}
			// Setting the same label (compared with case) raises no event and does not mark the
			// project changed.
			if (element.Label != newLabel)
			{
				element.Label = newLabel;
				IsDirty = true;
				ElementRenamed?.Invoke(this, new ProjectCollectionEventArgs(element));
			}
		}

		/// <summary>
		/// Deletes the element with what belongs to it (its results and links; for a container, its elements)
		/// once the ElementToBeDeleted handlers agree. False when they cancel or the element is not in the project.
		/// </summary>
		public bool DeleteItem(Element element)
		{
			return Delete(element, true);
		}

		/// <summary>Deletes the element with what belongs to it, without asking.</summary>
		public bool DeleteItemNoPrompt(Element element)
		{
			return Delete(element, false);
		}

		/// <summary>Raises ObjectDropped for something dropped on the project or on one of its elements (target).</summary>
		public void DropObject(DNADecoder decoder, Element target)
		{
			ObjectDropped?.Invoke(this, new ProjectCollectionEventArgs(target) { Decoder = decoder });
		}

		/// <summary>Asks the application to show the property sheet of an element.</summary>
		public void FireShowPropertySheet(Element element)
		{
			ShowPropertySheet?.Invoke(this, new ProjectCollectionEventArgs(element));
		}

		/// <summary>Tells the listeners that the parameters of the project or of its elements changed.</summary>
		public void FireParametersModified()
		{
			// The new-element list is cleared before listeners are told.
			m_Parameters.ClearNewElementList();
			ParametersModified?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Sets whether runs of a new project are recorded in the project log.</summary>
		public void SetInitialProjectLogFlag(bool enabled)
		{
			m_ProjectLog.Enabled = enabled;
		}

		/// <summary>Closes the project: every element is disposed and the listeners are dropped.</summary>
		public override void Dispose()
		{
			// A snapshot is taken so the lists can be cleared after every element, containers
			// first, was disposed.
			foreach (Element element in m_Containers.Cast<Element>().Concat(m_Elements).ToList())
			{
				element.Dispose();
			}
			m_Elements.Clear();
			m_Containers.Clear();
			m_ByID.Clear();
			ElementAdded = null;
			ElementDeleted = ElementsHaveBeenDeleted = null;
			ElementRenamed = null;
			ElementToBeDeleted = null;
			ProjectBeingSaved = null;
			ProjectOpened = null;
			ObjectDropped = null;
			OpenElementView = UpdateElementView = PromptForParameters = null;
			MessageDialog = null;
			ShowPropertySheet = null;
			base.Dispose();
		}

		#endregion

		#region Running support

		/// <summary>Raises PromptForParameters for the elements about to run; false when a handler cancels.</summary>
		internal bool ResolveParameters(IEnumerable<Element> elements)
		{
			// Handlers receive the elements keyed by ID, whatever order they were given in.
			ProjectCollectionEventArgs args = new ProjectCollectionEventArgs(ToSortedList(elements));
			PromptForParameters?.Invoke(this, args);
			return !args.Cancel;
		}

		/// <summary>
		/// Records the log of a run: the element's Log element is created or replaced with the text, the
		/// project log gets it too when enabled, and the views of the element and of its log are told to refresh.
		/// </summary>
		internal Log ApplyRunLog(Element element, string logText, bool failed)
		{
			// A new log is a child of the element, labelled after it; for "Query" that is "Query
			// Log".
			Log log = GetLog(element as IRunnable) as Log;
			if (log == null)
			{
				log = new Log(element.Label + " Log", element, false) { Text = logText };
				AddElement(log, false);
			}
			else
			{
				log.Text = logText;
				log.OnUpdateView(EventArgs.Empty);
			}
			element.HasError = failed;
			if (m_ProjectLog.Enabled)
			{
				// The project log collects the text of every run only while it is enabled.
				m_ProjectLog.Append(logText);
			}
			IsDirty = true;
			element.OnUpdateView(EventArgs.Empty);
			return log;
		}

		/// <summary>
		/// Records the results of a run, an HTML result per file the server wrote: the element's results take the
		/// new files in order (more are added, the rest deleted), and each is downloaded unless the job manager's
		/// AllowResultDownload handlers decline (its view then shows the download stub).
		/// </summary>
		internal void ApplyRunResults(Element element, string[] serverFiles)
		{
			// Results are matched to server files by position. With 3 results and 2 files, the
			// first two are reused and the third is deleted. With 1 result and 3 files, the first
			// is reused and two new ones are added.
			List<ODSResult> results = m_Elements.OfType<ODSResult>().Where(r => r.ParentID == element.ID).ToList();
			for (int i = 0; i < serverFiles.Length; i++)
			{
				ODSResult result = i < results.Count ? results[i]
					: new ODSResult(GetDefaultElementName(ElementType.ODSResult), null, ODSResult.ODSResultTypes.HTML, element);
				result.SetServerFile(serverFiles[i]);
				// The size comes from the file at that path, so the path must be readable from
				// this machine.
				if (JobManager.AllowDownload(new FileInfo(serverFiles[i]).Length))
				{
					result.EnsureCached();
				}
				if (i < results.Count)
				{
					result.OnUpdateView(EventArgs.Empty);
				}
				else
				{
					// New results go through AddElement with the auto-open setting, so a view may
					// open for them. Reused results only refresh.
					AddElement(result, true);
				}
			}
			if (results.Count > serverFiles.Length)
			{
				// Removed with events, as in a deletion by the user.
				RemoveElements(results.Skip(serverFiles.Length).Cast<Element>().ToList(), true);
			}
		}

		/// <summary>Raises MessageDialog.</summary>
		internal void ShowMessage(string text, MessageBoxIcon icon)
		{
			MessageDialog?.Invoke(this, new MessageBoxTextEventArgs(text, icon));
		}

		/// <summary>Raises UpdateElementView for the element.</summary>
		internal void FireUpdateElementView(Element element)
		{
			// The project gets no UpdateElementView, but its code refresh below still runs.
			if (element != this)
			{
				UpdateElementView?.Invoke(this, new ProjectCollectionEventArgs(element));
			}
			// A task's code item shows the task's current code.
			Element code = element is SubmitableElement ? FindChild((SubmitableElement)element, e => e is Code) : null;
			if (code != null)
			{
				code.OnUpdateView(EventArgs.Empty);
			}
		}

		/// <summary>Raises OpenElementView for the element.</summary>
		internal void FireOpenElementView(Element element)
		{
			OpenElementView?.Invoke(this, new ProjectCollectionEventArgs(element));
		}

		/// <summary>
		/// Orders elements so that each comes after those of them it depends on (its producer, the elements
		/// linked into it, or their producers); otherwise the given order is kept.
		/// </summary>
		internal List<Element> OrderByDependencies(IList<Element> elements)
		{
			// This is a depth-first ordering. With [task, data], where data is linked into the
			// task, the result is [data, task]. Elements not in the list do not appear in the
			// result.
			List<Element> ordered = new List<Element>();
			HashSet<Element> visiting = new HashSet<Element>();
			HashSet<Element> wanted = new HashSet<Element>(elements);
			foreach (Element element in elements)
			{
				Visit(element, wanted, visiting, ordered);
			}
			return ordered;
		}

		private void Visit(Element element, HashSet<Element> wanted, HashSet<Element> visiting, List<Element> ordered)
		{
			// An element is marked on entry, so a cycle ends at the first element met again. It is
			// then placed where its first visit finishes.
			if (!visiting.Add(element))
			{
				return;
			}
			foreach (Element parent in GetParentsOf(element))
			{
				// A parent that is not in the list is replaced by its own producer, one step up
				// only. Deeper ancestors are not followed.
				Element source = wanted.Contains(parent) ? parent : parent.GetParent();
				if (source != null && wanted.Contains(source))
				{
					Visit(source, wanted, visiting, ordered);
				}
			}
			ordered.Add(element);
		}

		#endregion

		#region Project file

		/// <summary>
		/// Reads the project file the decoder names and returns its version (0 when the file has none).
		/// Items that could not be read are skipped and described in messages.
		/// </summary>
		/// <exception cref="FileNotFoundException">The file does not exist.</exception>
		/// <exception cref="ElementException">The file is not a project file (OpenFileAsProjectFile).</exception>
		public double OpenProject(DNADecoder decoder, out List<string> messages)
		{
			if (decoder == null)
			{
				throw new ArgumentNullException("decoder");
			}
			messages = new List<string>();
			string path = DecoderFactory.GetLocalPath(decoder);
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				throw new FileNotFoundException(string.Format(CultureInfo.CurrentCulture, "The project file '{0}' was not found.", path ?? decoder.Name), path);
			}
			XmlDocument document = new XmlDocument();
			try
			{
				document.Load(path);
			}
			catch (XmlException ex)
			{
				throw new ElementException(ElementExceptionType.OpenFileAsProjectFile, string.Format(CultureInfo.CurrentCulture, "'{0}' is not a project file.", path), null, ex);
			}
			XmlElement root = document.DocumentElement;
			if (root.Name != RootTag)
			{
				throw new ElementException(ElementExceptionType.OpenFileAsProjectFile, string.Format(CultureInfo.CurrentCulture, "'{0}' is not a project file.", path));
			}
			double version;
			// A missing, unparsable, zero or negative version returns 0 before anything is read.
			// The project then stays empty, and Path and Label are unchanged.
			if (!double.TryParse(ReadAttribute(root, "Version", "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out version) || version <= 0)
			{
				return 0;
			}
			ReadProject(root, messages);
			SetLocation(path, decoder);
			foreach (Element element in GetElementList())
			{
				// ElementAdded is raised only after every item is read and the location is set, so
				// handlers see the whole project. GetElementList leaves out links, so no link gets
				// this event on open.
				RaiseElementAdded(element, false);
			}
			// This is cleared last, so that reading and the ElementAdded handlers do not leave a
			// freshly opened project marked as changed.
			IsDirty = false;
			ProjectOpened?.Invoke(this, new ProjectCollectionEventArgs((Element)null) { Decoder = decoder, xNode = root });
			return version;
		}

		/// <summary>Writes the project to its file.</summary>
		/// <exception cref="InvalidOperationException">The project has no file yet.</exception>
		public bool Save()
		{
			if (string.IsNullOrEmpty(Path))
			{
				throw new InvalidOperationException("The project has not been saved to a file yet.");
			}
			// If writing throws, Path is kept and IsDirty stays set.
			WriteProject(Path);
			IsDirty = false;
			return true;
		}

		/// <summary>Writes the project to a new file (local, or in a server's folder), which becomes its file.</summary>
		public bool SaveAs(SaveAsPath path, DNADecoder decoder)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			// Without a decoder, one is made from the path. The chosen local file wins over the
			// decoder's path.
			decoder = decoder ?? DecoderFactory.Create(path);
			string file = path.fileInfo != null ? path.fileInfo.FullName : DecoderFactory.GetLocalPath(decoder);
			WriteProject(file);
			SetLocation(file, decoder);
			IsDirty = false;
			return true;
		}

		/// <summary>
		/// Writes a recovery copy of the project to the file the recovery information names; the project's own
		/// file and state stay as they are. With updateLinked, changed programs are written back to their files.
		/// </summary>
		public void SaveForProjectRecovery(EGProjectRecoveryInfo saveInfo, bool applicationExiting, bool updateLinked)
		{
			if (saveInfo == null)
			{
				throw new ArgumentNullException("saveInfo");
			}
			// The recovery folder is made when it is missing.
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(saveInfo.RecoveryFilePath));
			WriteProject(saveInfo.RecoveryFilePath);
			if (updateLinked)
			{
				// Only linked programs with unsaved view changes are written. Embedded code is
				// already in the recovery file.
				foreach (CodeTask codeTask in m_Elements.OfType<CodeTask>().Where(c => !c.Embedded && c.IsViewDirty))
				{
					codeTask.SaveToFile();
				}
			}
			_logger.InfoFormat("SaveForProjectRecovery() - saved to {0} (exiting: {1})", saveInfo.RecoveryFilePath, applicationExiting);
		}

		private void SetLocation(string path, DNADecoder decoder)
		{
			// The project's label follows the file name without its extension; "C:\Work\Sales.egp"
			// gives "Sales". ElementRenamed is raised even when the label stays the same.
			Path = path;
			Decoder = decoder;
			Label = System.IO.Path.GetFileNameWithoutExtension(path);
			ElementRenamed?.Invoke(this, new ProjectCollectionEventArgs(this));
		}

		private void WriteProject(string file)
		{
			// The file is written in full to a ".tmp" file beside the target and only then moved
			// over it, so a failed write leaves the existing project file as it was. The temporary
			// file is replaced each time.
			string temp = file + ".tmp";
			using (XmlTextWriter writer = new XmlTextWriter(temp, Encoding.UTF8))
			{
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument();
				writer.WriteStartElement(RootTag);
				writer.WriteAttributeString("Version", FileVersion.ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString("ID", ID);
				writer.WriteStartElement("ProjectLog");
				m_ProjectLog.WriteXml(writer);
				writer.WriteEndElement();
				writer.WriteStartElement(ElementsTag);
				// Containers are written before elements, each list in its own order. Register
				// sorts them back by kind, so the order of ContainerList survives a save and
				// reopen.
				foreach (Element element in m_Containers.Cast<Element>().Concat(m_Elements))
				{
					writer.WriteStartElement(ElementTag);
					writer.WriteAttributeString("Type", element.GetType().Name);
					element.WriteXml(writer);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				m_DecisionManager.WriteXml(writer);
				m_Parameters.WriteXml(writer);
				// Handlers write inside the root node, after the elements, conditions and
				// parameters and before the root is closed. They must leave the writer at the same
				// nesting level.
				ProjectBeingSaved?.Invoke(this, new ProjectCollectionEventArgs((Element)null) { Decoder = Decoder, xWriter = writer });
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
			if (File.Exists(file))
			{
				File.Delete(file);
			}
			File.Move(temp, file);
		}

		private void ReadProject(XmlElement root, List<string> messages)
		{
			// The file's ID replaces the new project's ID. A file without one keeps the current
			// ID.
			ID = ReadAttribute(root, "ID", ID);
			XmlNode logNode = root["ProjectLog"];
			if (logNode != null)
			{
				m_ProjectLog.ReadXml(logNode);
			}
			XmlNode elements = root[ElementsTag];
			// Only direct children named Element are read. A missing Elements node reads as empty.
			foreach (XmlNode node in elements == null ? new XmlNode[0] : elements.ChildNodes.Cast<XmlNode>().Where(n => n.Name == ElementTag))
			{
				string typeName = ReadAttribute(node, "Type", string.Empty);
				// The Type attribute is a class name in Element's namespace and assembly. Renaming
				// or moving an element class makes items of that kind in existing files
				// unreadable; they are then skipped.
				Type type = typeof(Element).Assembly.GetType(typeof(Element).Namespace + "." + typeName, false);
				try
				{
					// The project class itself, abstract types and anything that is not an Element
					// are refused, so a file cannot make the reader build arbitrary types.
					if (type == null || !typeof(Element).IsAssignableFrom(type) || type.IsAbstract || typeof(ProjectCollection).IsAssignableFrom(type))
					{
						throw new NotSupportedException("unknown kind of item");
					}
					// The nonPublic flag lets the protected parameterless constructors (as in PFD)
					// be used for reading.
					Element element = (Element)Activator.CreateInstance(type, true);
					element.ReadXml(node);
					// Register is used here instead of AddElement: there is no duplicate check, no
					// container placement, no input links and no ElementAdded while reading. An
					// element whose ID repeats an earlier one replaces it in the ID index, but
					// both stay in the lists.
					Register(element);
				}
				catch (Exception ex)
				{
					_logger.Warn("OpenProject() - an item was skipped", ex);
					messages.Add(string.Format(CultureInfo.CurrentCulture, "The item '{0}' ({1}) could not be read and was skipped: {2}",
						ReadAttribute(node, "Label", string.Empty), typeName, ex.Message));
				}
			}
			// Inputs are resolved after all items are read, because an input may come later in the
			// file than the task that uses it.
			foreach (SubmitableElement task in m_Elements.OfType<SubmitableElement>())
			{
				task.ResolveInputs();
				if (!ServerIsKnown(task.Server))
				{
					HasMetaDataMismatch = true;
					messages.Add(string.Format(CultureInfo.CurrentCulture, "'{0}' runs on the server '{1}', which is not defined here.", task.Label, task.Server));
				}
			}
			m_DecisionManager.ReadXml(root);
			m_Parameters.ReadXml(root);
		}

		private static bool ServerIsKnown(string serverName)
		{
			try
			{
				// A task with no server counts as matching.
				return string.IsNullOrEmpty(serverName) || new GARRETRA.EG.SDS.Model.Broker().Root.Servers.Contains(serverName);
			}
			catch (Exception ex)
			{
				_logger.Warn("ServerIsKnown() - the server list could not be read", ex);
				// When the server list cannot be read, every server counts as known, so no
				// mismatch is reported.
				return true;
			}
		}

		#endregion

		#region Internal bookkeeping

		internal void AddElement(Element element, bool useAutoOpenSetting)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			if (element.IsDisposed)
			{
				throw new ElementException(ElementExceptionType.Missing, string.Format(CultureInfo.CurrentCulture, "'{0}' was deleted.", element.Label), element);
			}
			// Removed elements are disposed and caught above, so the Project check only refuses
			// elements of another project.
			if (ContainsElement(element) || (element.Project != null && element.Project != this))
			{
				throw new ElementException(ElementExceptionType.AlreadyInProject, string.Format(CultureInfo.CurrentCulture, "'{0}' is already in a project.", element.Label), element);
			}
			CodeTask codeTask = element as CodeTask;
			// A linked program file can be in the project once, compared by full path ignoring
			// case. Embedded programs are not checked.
			if (codeTask != null && !codeTask.Embedded)
			{
				Element same = m_Elements.Find(e => e is CodeTask && !((CodeTask)e).Embedded && CompareDecoderFullPaths(((CodeTask)e).Decoder, codeTask.Decoder));
				if (same != null)
				{
					throw new ElementException(ElementExceptionType.SingleInstanceElementAlreadyExists,
						string.Format(CultureInfo.CurrentCulture, "The program '{0}' is already in the project.", same.Label), same);
				}
			}
			// Containers and information maps never get a container. Others take their producer's
			// container, else the first process flow.
			if (string.IsNullOrEmpty(element.Container) && !(element is ContainerElement) && !(element is InformationMap))
			{
				Element producer = element.GetParentIn(this);
				// When no process flow exists, one is made through AddContainer. ElementAdded for
				// that flow is therefore raised before the one for this element.
				element.Container = producer != null ? producer.Container : GetOrCreateFlow().ID;
			}
			Register(element);
			SubmitableElement task = element as SubmitableElement;
			if (task != null)
			{
				// Links are made before ElementAdded, so handlers see the task already wired to
				// its inputs.
				LinkInputs(task);
			}
			IsDirty = true;
			RaiseElementAdded(element, useAutoOpenSetting);
		}

		private void RaiseElementAdded(Element element, bool useAutoOpenSetting)
		{
			ElementAdded?.Invoke(this, new ProjectCollectionEventArgs(element) { UseAutoOpenSetting = useAutoOpenSetting });
		}

		private Element AddTo(Element element, string containerID, bool fireOpenEvent)
		{
			// The given container wins. A null or empty ID falls back to the default placement in
			// AddElement.
			element.Container = containerID;
			AddElement(element, fireOpenEvent);
			if (fireOpenEvent)
			{
				FireOpenElementView(element);
			}
			return element;
		}

		private static void ThrowIfExisting(Element existing, ElementExceptionType type)
		{
			if (existing != null)
			{
				throw new ElementException(type, string.Format(CultureInfo.CurrentCulture, "'{0}' is already in the project.", existing.Label), existing);
			}
		}

		private ContainerElement GetOrCreateFlow()
		{
			return m_Containers.Find(c => c is PFD) ?? AddContainer(ContainerType.Pfd);
		}

		private void Register(Element element)
		{
			element.Project = this;
			// A later element with the same ID takes over the index entry.
			m_ByID[element.ID] = element;
			if (element is ContainerElement)
			{
				m_Containers.Add((ContainerElement)element);
			}
			else
			{
				m_Elements.Add(element);
			}
		}

		private void LinkInputs(SubmitableElement task)
		{
			// Unknown input IDs and a task listed as its own input are skipped. AddLink keeps one
			// link per pair, so this can be repeated.
			foreach (Element input in task.InputIDs.Select(GetElement).Where(e => e != null && e != task).ToList())
			{
				AddLink(input, task);
			}
		}

		private Element FindChild(IRunnable runnable, Predicate<Element> match)
		{
			// The first match in the order elements were added.
			return runnable == null ? null : m_Elements.Find(e => e.ParentID == runnable.ID && match(e));
		}

		private static bool IsExportableCode(Element element)
		{
			SubmitableElement task = element as SubmitableElement;
			// Code made of white space only is not exportable.
			return task != null && task.SubmitString.Trim().Length > 0;
		}

		private bool Delete(Element element, bool prompt)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			// An element that is not in the project is neither deleted nor reported.
			if (!ContainsElement(element))
			{
				return false;
			}
			List<Element> doomed = new List<Element>();
			CollectDependents(element, doomed);
			// With no handlers, or with prompt false, deletion goes ahead. Handlers see the doomed
			// elements without links, keyed by ID.
			if (prompt && ElementToBeDeleted != null)
			{
				ProjectCollectionEventArgs args = new ProjectCollectionEventArgs(ToSortedList(doomed.Where(e => !(e is Link))));
				ElementToBeDeleted(this, ref args);
				// A cancel leaves the project untouched.
				if (args.Cancel)
				{
					return false;
				}
			}
			RemoveElements(doomed, true);
			return true;
		}

		/// <summary>
		/// This recurses, so the results of results, the members of a container, and the links and
		/// shortcuts pointing at any of them all go too. The Contains check keeps each element once
		/// and stops cycles. Containers are not searched, since they are not in m_Elements.
		/// </summary>
		private void CollectDependents(Element element, List<Element> doomed)
		{
			if (doomed.Contains(element))
			{
				return;
			}
			doomed.Add(element);
			// A snapshot is taken because the recursion works on the same list.
			foreach (Element other in m_Elements.ToArray())
			{
				Link link = other as Link;
				ShortCutToElement shortcut = other as ShortCutToElement;
				if (other.ParentID == element.ID || (element is ContainerElement && other.Container == element.ID)
					|| (link != null && (link.FromID == element.ID || link.ToID == element.ID))
					|| (shortcut != null && shortcut.ReferenceID == element.ID))
				{
					CollectDependents(other, doomed);
				}
			}
		}

		/// <summary>
		/// Every doomed element is taken out of the indexes, the conditions and task inputs before
		/// any event is raised. ElementDeleted handlers therefore see a project that already lacks
		/// all of them.
		/// </summary>
		private void RemoveElements(List<Element> doomed, bool raiseEvents)
		{
			foreach (Element element in doomed)
			{
				m_ByID.Remove(element.ID);
				m_Elements.Remove(element);
				// For an element that is not a container, this removes a null, which finds
				// nothing.
				m_Containers.Remove(element as ContainerElement);
				m_DecisionManager.RemoveElementEverywhere(element);
				foreach (SubmitableElement task in m_Elements.OfType<SubmitableElement>())
				{
					// Task inputs never keep the ID of a removed element.
					task.InputIDs.Remove(element.ID);
				}
			}
			IsDirty = true;
			foreach (Element element in doomed)
			{
				if (raiseEvents)
				{
					ElementDeleted?.Invoke(this, new ProjectCollectionEventArgs(element));
				}
				// Each element is disposed right after its own ElementDeleted, so later handlers
				// receive a disposed element in ElementsHaveBeenDeleted.
				element.Dispose();
			}
			if (raiseEvents)
			{
				ElementsHaveBeenDeleted?.Invoke(this, new ProjectCollectionEventArgs(ToSortedList(doomed)));
			}
		}

		/// <summary>
		/// The list is keyed and sorted by ID, not by the given order. A repeated ID keeps the last
		/// element.
		/// </summary>
		private static SortedList ToSortedList(IEnumerable<Element> elements)
		{
			SortedList list = new SortedList();
			foreach (Element element in elements)
			{
				list[element.ID] = element;
			}
			return list;
		}

		#endregion
	}
}
