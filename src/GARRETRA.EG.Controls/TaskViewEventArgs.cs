using System;

namespace GARRETRA.EG.Controls
{
	/// <summary>
	/// The task chosen in the task list: which task, in which mode, from which template.
	/// </summary>
	public class TaskViewEventArgs : EventArgs
	{
		/// <summary>
		/// Creates the arguments for the chosen task.
		/// </summary>
		public TaskViewEventArgs(Guid taskGuid, bool isWizard, string xml, string templateName, string templateFileName)
		{
			this.TaskGuid = taskGuid;
			this.IsWizard = isWizard;
			this.Xml = xml;
			this.TemplateName = templateName;
			this.TemplateFileName = templateFileName;
		}

		/// <summary>
		/// The task's CLSID.
		/// </summary>
		public Guid TaskGuid { get; private set; }

		/// <summary>
		/// True to start the task in its wizard view.
		/// </summary>
		public bool IsWizard { get; private set; }

		/// <summary>
		/// The task's saved state (template XML), or null.
		/// </summary>
		public string Xml { get; private set; }

		/// <summary>
		/// The template's name, or an empty string.
		/// </summary>
		public string TemplateName { get; private set; }

		/// <summary>
		/// The template's full file path, or an empty string.
		/// </summary>
		public string TemplateFileName { get; private set; }
	}
}
