using System;

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// Tag of a task item of the Tasks menus: which task to launch and whether it opens as a wizard.
	/// </summary>
	public class TaskItem
	{
		/// <summary>Describes a task of the menu.</summary>
		public TaskItem(Guid taskGuid, bool isWizard)
		{
			TaskGuid = taskGuid;
			IsWizard = isWizard;
		}

		/// <summary>The class id of the task.</summary>
		public Guid TaskGuid { get; private set; }

		/// <summary>True when the task opens as a wizard.</summary>
		public bool IsWizard { get; private set; }
	}
}
