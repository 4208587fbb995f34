using System;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A shortcut in a flow to a task of the project; running it runs the task.
	/// </summary>
	public class ShortCutToTask : ShortCutToElement, IRunnable
	{
		/// <summary>Creates the element (used when reading a project file).</summary>
		protected ShortCutToTask()
		{
		}

		/// <summary>Creates a shortcut to the task, in the given container.</summary>
		public ShortCutToTask(SubmitableElement task, string container) : base(task, container)
		{
		}

		/// <summary>A task reference.</summary>
		public override ElementType Type => ElementType.TaskRef;

		/// <summary>True when the task can run.</summary>
		public bool CanRun
		{
			get
			{
				SubmitableElement task = ReferenceElement as SubmitableElement;
				return task != null && task.CanRun;
			}
		}

		/// <summary>Tells the views that the condition of the task changed.</summary>
		public void OnConditionChanged(EventArgs e)
		{
			OnIconChanged(e);
			OnUpdateView(e);
		}
	}
}
