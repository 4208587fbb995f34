using System;
using System.Windows.Forms;
using System.Xml;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.Shared.AddIns;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// An analysis task provided by an add-in of the task registry (ProjectCollection.AddInReg), identified by its
	/// class ID. The task keeps its settings (from a task template when it was made from one), its input data and the
	/// code it submits. A task whose add-in is not installed cannot be made or shown (AddInException, FailedToLoad).
	/// </summary>
	public class EGTask : SubmitableElement
	{
		private Guid m_TaskGuid;
		private bool m_IsWizard;
		private string m_TemplateXML = string.Empty;
		private string m_TemplateFileName = string.Empty;
		private string m_SavedState;

		/// <summary>Creates the task (used when reading a project file).</summary>
		protected EGTask()
		{
		}

		/// <summary>Creates a task of the add-in <paramref name="taskGuid"/> in the given container.</summary>
		/// <param name="taskGuid">Class ID of the add-in.</param>
		/// <param name="container">ID of the process flow.</param>
		/// <param name="project">The project the task is made for (it names the task).</param>
		/// <param name="isWizard">True for a wizard, which makes its own data; false for a task that analyses input data.</param>
		/// <exception cref="AddInException">The add-in is not installed (FailedToLoad).</exception>
		public EGTask(Guid taskGuid, string container, ProjectCollection project, bool isWizard) : base(string.Empty, container)
		{
			m_TaskGuid = taskGuid;
			m_IsWizard = isWizard;
			AddIn addIn = RequireAddIn();
			string name = string.IsNullOrEmpty(addIn.Name) ? "Task" : addIn.Name;
			Label = project == null ? name : project.GetUniqueName(name);
		}

		/// <summary>A task of an add-in.</summary>
		public override TaskType TypeOfTask
		{
			get { return TaskType.TASK; }
		}

		/// <summary>The class ID of the add-in.</summary>
		public Guid TaskGuid
		{
			get { return m_TaskGuid; }
		}

		/// <summary>True when the task needs input data before it is shown (an analysis task, not a wizard).</summary>
		public bool RequiresData
		{
			get { return !m_IsWizard; }
		}

		/// <summary>True when the task starts from the active data when there is one (a wizard).</summary>
		public bool InitializeData
		{
			get { return m_IsWizard; }
		}

		/// <summary>The settings of the task template the task was made from (empty when none).</summary>
		public string TemplateXML
		{
			get { return m_TemplateXML; }
			set { m_TemplateXML = value ?? string.Empty; }
		}

		/// <summary>The full path of the task template file the task was made from (empty when none).</summary>
		public string TemplateFileName
		{
			get { return m_TemplateFileName; }
			set { m_TemplateFileName = value ?? string.Empty; }
		}

		/// <summary>The view the task shows first (its dialog, or the natural-language summary).</summary>
		public ViewType CurrentViewType { get; set; }

		/// <summary>Asked by the task's dialog before it closes to run the task.</summary>
		public CanICloseNow CanICloseNowCallback { get; set; }

		/// <summary>Names the task after the template it was made from (made unique in its project).</summary>
		public void SetLabelToTemplateName(string templateName)
		{
			if (string.IsNullOrEmpty(templateName))
			{
				return;
			}
			if (Project != null)
			{
				Project.RenameElement(this, Project.GetUniqueName(templateName));
			}
			else
			{
				Label = templateName;
			}
		}

		/// <summary>Adds input data to the task.</summary>
		public void AddInput(ITaskInput input)
		{
			AddInputData(input);
		}

		/// <summary>Drops the code the add-in generated, so that it is generated again from the settings.</summary>
		public void ClearSubmitString()
		{
			SubmitString = string.Empty;
			IsViewDirty = false;
		}

		/// <summary>
		/// Shows the task: its server, input data and code. Run and Save keep the changes (RollBack undoes them);
		/// Run first asks CanICloseNowCallback.
		/// </summary>
		/// <exception cref="AddInException">The add-in is not installed (FailedToLoad).</exception>
		public ShowResult Show(IWin32Window owner)
		{
			RequireAddIn();
			m_SavedState = ElementState.Capture(this);
			using (TaskDialog dialog = new TaskDialog(this, Label, 520, 360))
			{
				DialogLayout.AddRow(dialog.Grid, "Server:", new Label { Text = Server, AutoSize = true }, false);
				ListBox inputs = DialogLayout.AddRow(dialog.Grid, "Input data:", new ListBox { Height = 60 }, false);
				foreach (ITaskInput input in InputData)
				{
					inputs.Items.Add(input);
				}
				TextBox code = DialogLayout.AddRow(dialog.Grid, "&Code:", new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Text = SubmitString }, true);
				dialog.ApplySettings = delegate
				{
					if (code.Text != SubmitString)
					{
						SubmitString = code.Text;
						IsViewDirty = true;
					}
					return null;
				};
				dialog.CanICloseNowCallback = CanICloseNowCallback;
				return dialog.ShowTask(owner);
			}
		}

		/// <summary>Takes back the changes made since the task was last shown, and links its inputs again.</summary>
		public void RollBack(ProjectCollection project)
		{
			if (m_SavedState != null)
			{
				ElementState.Restore(this, m_SavedState);
				m_SavedState = null;
			}
			if (project != null)
			{
				project.UpdateShortcutAssociations(this);
			}
		}

		/// <summary>The add-in of the task.</summary>
		/// <exception cref="AddInException">It is not installed (FailedToLoad).</exception>
		private AddIn RequireAddIn()
		{
			AddInRegistry registry = ProjectCollection.AddInReg;
			AddIn addIn = registry == null ? null : registry.ElementInfo(m_TaskGuid.ToString("B"));
			if (addIn == null)
			{
				throw new AddInException(ErrorType.FailedToLoad, string.Format("The task {0} is not installed.", m_TaskGuid.ToString("B")));
			}
			return addIn;
		}

		/// <summary>Writes the task's add-in and template.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			writer.WriteElementString("TaskGuid", m_TaskGuid.ToString());
			writer.WriteElementString("IsWizard", m_IsWizard ? "true" : "false");
			writer.WriteElementString("Template", m_TemplateXML);
			writer.WriteElementString("TemplateFile", m_TemplateFileName);
			writer.WriteElementString("ViewType", CurrentViewType.ToString());
		}

		/// <summary>Reads what WriteXml wrote.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			m_TaskGuid = new Guid(ReadChildText(node, "TaskGuid", Guid.Empty.ToString()));
			m_IsWizard = ReadChildText(node, "IsWizard", "false") == "true";
			m_TemplateXML = ReadChildText(node, "Template", string.Empty);
			m_TemplateFileName = ReadChildText(node, "TemplateFile", string.Empty);
			ViewType viewType;
			CurrentViewType = Enum.TryParse(ReadChildText(node, "ViewType", string.Empty), out viewType) ? viewType : default(ViewType);
		}
	}
}
