using System;

namespace GARRETRA.EG.Controls
{
	/// <summary>
	/// Asks the host whether the user may use a task, and whether the task supports templates.
	/// </summary>
	public delegate void TaskAuthorizationEventHandler(TaskAuthorizationEventArgs e);

	/// <summary>
	/// The question (task CLSID) and the host's answers of an authorization request.
	/// </summary>
	public class TaskAuthorizationEventArgs : EventArgs
	{
		/// <summary>
		/// Creates a request for the task of the given CLSID; unanswered, the task is not authorized.
		/// </summary>
		public TaskAuthorizationEventArgs(string clsid)
		{
			this.Clsid = clsid;
		}

		/// <summary>
		/// The CLSID of the task asked about.
		/// </summary>
		public string Clsid { get; private set; }

		/// <summary>
		/// Set by the host: the user may use the task.
		/// </summary>
		public bool Authorized { get; set; }

		/// <summary>
		/// Set by the host: the task can be saved as a task template.
		/// </summary>
		public bool SupportsTemplates { get; set; }
	}
}
