using System;
using System.Windows.Forms;
using System.Xml;
using GARRETRA.EG.Utilities.TaskScheduler;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// The schedule of a project or of one of its process flows: a task of the system's task scheduler that
	/// starts this program on the saved project file (and the flow), at the times its triggers give.
	/// </summary>
	public class ScheduleElement : Element
	{
		private string m_TargetID = string.Empty;

		/// <summary>Creates the element (used when reading a project file).</summary>
		protected ScheduleElement()
		{
		}

		/// <summary>Creates the schedule <paramref name="name"/> of <paramref name="target"/> (the project or a flow).</summary>
		public ScheduleElement(string name, Element target, ProjectCollection project) : base(name, string.Empty)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			m_TargetID = target == project ? string.Empty : target.ID;
			PendingProject = project;
		}

		/// <summary>A schedule.</summary>
		public override ElementType Type
		{
			get { return ElementType.SCHEDULE; }
		}

		private ProjectCollection PendingProject { get; set; }

		/// <summary>The name of the task in the task scheduler.</summary>
		public string TaskName
		{
			get { return "JalraLin " + ID; }
		}

		/// <summary>True when the task scheduler holds the schedule's task.</summary>
		public bool IsInScheduler
		{
			get { return Scheduler.TaskExists(TaskName); }
		}

		/// <summary>True when the task has at least one trigger (it will run).</summary>
		public bool IsScheduled
		{
			get { return Scheduler.GetTriggers(TaskName).Length > 0; }
		}

		/// <summary>The arguments the program is started with: the project file, then the flow to run when the schedule is a flow's.</summary>
		internal string Arguments
		{
			get
			{
				ProjectCollection project = Project ?? PendingProject;
				if (project == null || string.IsNullOrEmpty(project.Path))
				{
					throw new ElementException(ElementExceptionType.Missing, "Save the project before scheduling it.", this);
				}
				Element flow = project.GetElement(m_TargetID);
				string arguments = "\"" + project.Path + "\"";
				return flow == null ? arguments : arguments + " /flow \"" + flow.Label + "\"";
			}
		}

		/// <summary>Puts the schedule's task in the task scheduler and lets the user set its triggers; false when the user cancels.</summary>
		/// <exception cref="ElementException">The project has not been saved to a file (Missing).</exception>
		public bool OpenNew(IntPtr owner)
		{
			Scheduler.CreateTask(TaskName, Application.ExecutablePath, Arguments);
			return Scheduler.EditTask(owner, TaskName);
		}

		/// <summary>Lets the user change the triggers of the task (put back in the scheduler when it is missing); false when the user cancels.</summary>
		public bool OpenExisting(IntPtr owner)
		{
			if (!IsInScheduler)
			{
				Scheduler.CreateTask(TaskName, Application.ExecutablePath, Arguments);
			}
			return Scheduler.EditTask(owner, TaskName);
		}

		/// <summary>
		/// Drops the schedule: its task is deleted from the scheduler when <paramref name="bTidyScheduler"/> is set,
		/// the element leaves its project, and with <paramref name="bCloseIfEmpty"/> its container goes too when it is left empty.
		/// </summary>
		public void CleanUp(bool bTidyScheduler, bool bCloseIfEmpty)
		{
			if (bTidyScheduler && IsInScheduler)
			{
				Scheduler.DeleteTask(TaskName);
			}
			ProjectCollection project = Project;
			if (project != null && project.ContainsElement(this))
			{
				ContainerElement container = GetContainer();
				project.DeleteItemNoPrompt(this);
				if (bCloseIfEmpty && container != null && project.GetAllElementsInContainer(container.ID).Count == 0)
				{
					project.DeleteItemNoPrompt(container);
				}
			}
		}

		/// <summary>Writes the flow scheduled (empty for the project).</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			writer.WriteAttributeString("Target", m_TargetID);
		}

		/// <summary>Reads what WriteXml wrote.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			m_TargetID = ReadAttribute(node, "Target", string.Empty);
		}
	}
}
