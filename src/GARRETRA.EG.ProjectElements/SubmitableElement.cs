using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.Shared.Parameters;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// An element that runs code on a server: a program (CodeTask) or a task whose code is generated
	/// from its settings. It holds the code, the name of the server it runs on and its input data;
	/// running hands the code to the job management (Submitter).
	/// </summary>
	public abstract class SubmitableElement : Element, IRunnable, IParameterizable
	{
		private static readonly Regex s_MacroReference = new Regex(@"&([A-Za-z_][A-Za-z0-9_]*)", RegexOptions.Compiled);
		private static readonly Regex s_MacroAssignment = new Regex(@"%let\s+([A-Za-z_][A-Za-z0-9_]*)\s*=", RegexOptions.Compiled | RegexOptions.IgnoreCase);

		private readonly List<string> m_InputIDs = new List<string>();
		private string m_Server;
		private string m_SubmitString = string.Empty;
		private int m_TaskUsers;

		/// <summary>The answer of the user to "replace the existing results?".</summary>
		public enum eReplaceResults
		{
			/// <summary>Not asked yet.</summary>
			NotSet,
			/// <summary>Replace the results.</summary>
			Yes,
			/// <summary>Keep the results (run a copy).</summary>
			No
		}

		/// <summary>Creates the element (used when reading a project file).</summary>
		protected SubmitableElement()
		{
		}

		/// <summary>Creates the element with its label, in the given container.</summary>
		protected SubmitableElement(string label, string container) : base(label, container)
		{
		}

		#region Kind and code

		/// <summary>A task.</summary>
		public override ElementType Type => ElementType.Task;

		/// <summary>The kind of work the element does.</summary>
		public abstract TaskType TypeOfTask { get; }

		/// <summary>The name of the server the code runs on (the default server when none was chosen).</summary>
		public string Server
		{
			get
			{
				if (string.IsNullOrEmpty(m_Server))
				{
					return GARRETRA.EG.SDS.Model.Server.DefaultServerName;
				}
				return m_Server;
			}
			set
			{
				if (m_Server != value)
				{
					m_Server = value;
					if (Project != null)
					{
						Project.IsDirty = true;
					}
					ServerChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>Raised when the server the element runs on changes.</summary>
		public event EventHandler ServerChanged;

		/// <summary>The code the element submits.</summary>
		public virtual string SubmitString
		{
			get { return m_SubmitString; }
			set { m_SubmitString = value ?? string.Empty; }
		}

		/// <summary>True when the code was changed in its view and not saved yet.</summary>
		public bool IsViewDirty { get; set; }

		#endregion

		#region Editing and running state

		/// <summary>Marks the element as in use (being edited or prepared to run); pair with EndTask.</summary>
		/// <exception cref="ElementException">The element was deleted (Missing).</exception>
		public void BeginTask()
		{
			ThrowIfDeleted();
			m_TaskUsers++;
		}

		/// <summary>Ends a use begun with BeginTask, also when its user deleted the element meanwhile (a cancelled new task).</summary>
		/// <exception cref="ElementException">No use was begun and the element was deleted (Missing).</exception>
		public void EndTask()
		{
			if (m_TaskUsers > 0)
			{
				m_TaskUsers--;
				return;
			}
			ThrowIfDeleted();
		}

		/// <summary>True between BeginTask and the matching EndTask.</summary>
		public bool IsInUse => m_TaskUsers > 0;

		/// <summary>True while a job of the element is queued or running.</summary>
		public bool IsRunning { get; internal set; }

		/// <summary>True when the last run failed to submit or ended with an error.</summary>
		public bool HasSubmitError { get; internal set; }

		/// <summary>True when the element can run now: it is in a project, has code and is not running.</summary>
		public virtual bool CanRun => !IsDisposed && !IsRunning && SubmitString.Trim().Length > 0;

		/// <summary>
		/// Called by the Submitter on the submitting thread just before the element's code is handed to a job.
		/// Tasks whose work is done on this machine (import of a local file, export, e-mail) do it here;
		/// an exception fails the run and its message goes to the element's log. Nothing to do by default.
		/// </summary>
		protected internal virtual void PrepareRun()
		{
		}

		/// <summary>The answer about replacing existing results for the next run.</summary>
		public eReplaceResults UserWantsToReplaceResults { get; set; }

		/// <summary>True when an earlier run left a log, results or output data.</summary>
		public bool HasExistingResults()
		{
			if (Project != null)
			{
				foreach (Element child in Project.GetChildren(this))
				{
					if (child.ParentID == ID && !(child is Code))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>Tells the views that the condition of the element changed (its icon shows it).</summary>
		public void OnConditionChanged(EventArgs e)
		{
			OnIconChanged(e);
			OnUpdateView(e);
		}

		private void ThrowIfDeleted()
		{
			if (IsDisposed)
			{
				throw new ElementException(ElementExceptionType.Missing, string.Format("'{0}' is no longer in the project.", Label), this);
			}
		}

		#endregion

		#region Stored processes

		/// <summary>True when the element's code can be written into a stored process.</summary>
		public bool CanWriteCodeToStoredProcessServer => !IsDisposed && SubmitString.Trim().Length > 0;

		/// <summary>True when the element's code can be replaced by the code of a stored process.</summary>
		public bool CanSynchronizeCodeWithStoredProcessServer => !IsDisposed && TypeOfTask == TaskType.Code;

		#endregion

		#region Parameters

		/// <summary>True: the code of submitable elements may refer to project parameters.</summary>
		public bool CanUseParameters => true;

		/// <summary>True when the code refers to parameters.</summary>
		public bool HasParameters => ParameterNames.Length > 0;

		/// <summary>The names of the macro variables the code refers to (&amp;name) and does not assign itself (%let).</summary>
		public string[] ParameterNames => FindParameterNames(SubmitString);

		/// <summary>The names of the macro variables the code refers to (&amp;name) and does not assign itself (%let).</summary>
		internal static string[] FindParameterNames(string code)
		{
			HashSet<string> assigned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (Match match in s_MacroAssignment.Matches(code ?? string.Empty))
			{
				assigned.Add(match.Groups[1].Value);
			}
			List<string> names = new List<string>();
			foreach (Match match in s_MacroReference.Matches(code ?? string.Empty))
			{
				string name = match.Groups[1].Value;
				if (!assigned.Contains(name) && !names.Exists(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
				{
					names.Add(name);
				}
			}
			return names.ToArray();
		}

		#endregion

		#region Inputs and outputs

		/// <summary>The IDs of the input data (kept when the input is not in the project yet).</summary>
		internal List<string> InputIDs => m_InputIDs;

		private readonly List<ITaskInput> m_PendingInputs = new List<ITaskInput>();

		/// <summary>The input data of the element.</summary>
		public List<ITaskInput> InputData
		{
			get
			{
				List<ITaskInput> inputs = new List<ITaskInput>();
				foreach (string id in m_InputIDs)
				{
					ITaskInput input = Project == null ? m_PendingInputs.Find(i => i.ID == id) : Project.GetElement(id) as ITaskInput;
					if (input != null)
					{
						inputs.Add(input);
					}
				}
				return inputs;
			}
		}

		/// <summary>Adds an input; in a project it is linked into the element.</summary>
		protected internal void AddInputData(ITaskInput input)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}
			if (!m_InputIDs.Contains(input.ID))
			{
				m_InputIDs.Add(input.ID);
				m_PendingInputs.Add(input);
			}
			Element element = input as Element;
			if (Project != null && element != null && Project.ContainsElement(element))
			{
				Project.AddLink(element, this);
			}
		}

		/// <summary>Drops the inputs that are no longer in the project (after reading a project file).</summary>
		internal void ResolveInputs()
		{
			m_InputIDs.RemoveAll(id => Project.GetElement(id) == null);
			m_PendingInputs.Clear();
		}

		/// <summary>The IDs of the output data (ShortCutToData elements) the element produced.</summary>
		public ArrayList OutputDataList
		{
			get
			{
				ArrayList list = new ArrayList();
				if (Project != null)
				{
					foreach (Element child in Project.GetChildren(this))
					{
						ShortCutToData output = child as ShortCutToData;
						if (output != null && output.ParentID == ID && output.LeafType == ShortCutDataLeafType.Output)
						{
							list.Add(output.ID);
						}
					}
				}
				return list;
			}
		}

		/// <summary>Where the output data of the element are written.</summary>
		public IList<SaveAsPath> ExpectedOutputDataAsSAP
		{
			get
			{
				List<SaveAsPath> paths = new List<SaveAsPath>();
				if (Project != null)
				{
					foreach (string id in OutputDataList)
					{
						ShortCutToData output = Project.GetElement(id) as ShortCutToData;
						Data data = output == null ? null : output.ReferenceElement as Data;
						if (data != null && !string.IsNullOrEmpty(data.FileName))
						{
							paths.Add(new SaveAsPath(new FileInfo(data.FileName)));
						}
					}
				}
				return paths;
			}
		}

		#endregion

		#region Project file

		/// <summary>Writes the server, the code and the inputs.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			if (!string.IsNullOrEmpty(m_Server))
			{
				writer.WriteAttributeString("Server", m_Server);
			}
			base.WriteXml(writer);
			foreach (string id in m_InputIDs)
			{
				writer.WriteStartElement("Input");
				writer.WriteAttributeString("ID", id);
				writer.WriteEndElement();
			}
			WriteCode(writer);
		}

		/// <summary>Writes the code as a Code child node; elements whose code lives elsewhere override it.</summary>
		protected virtual void WriteCode(XmlWriter writer)
		{
			writer.WriteElementString("Code", m_SubmitString);
		}

		/// <summary>Reads what WriteXml wrote.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			m_Server = ReadAttribute(node, "Server", null);
			m_InputIDs.Clear();
			foreach (XmlNode child in node.ChildNodes)
			{
				if (child.Name == "Input")
				{
					m_InputIDs.Add(ReadAttribute(child, "ID", string.Empty));
				}
			}
			ReadCode(node);
		}

		/// <summary>Reads the code written by WriteCode.</summary>
		protected virtual void ReadCode(XmlNode node)
		{
			m_SubmitString = ReadChildText(node, "Code", string.Empty);
		}

		#endregion
	}
}
