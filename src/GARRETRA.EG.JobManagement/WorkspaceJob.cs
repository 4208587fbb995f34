using System;
using GARRETRA.EG.ProjectElements;

namespace GARRETRA.EG.JobManagement
{
	/// <summary>
	/// A job that runs in a server's workspace session: an element's program, or code of the session itself
	/// (the code run when a session starts). Disconnecting a server cancels its workspace jobs.
	/// </summary>
	public class WorkspaceJob : Job
	{
		/// <summary>Creates the job running <paramref name="code"/> for <paramref name="element"/> on its server.</summary>
		public WorkspaceJob(SubmitableElement element, string code)
			: base(element, code)
		{
		}

		/// <summary>Creates a job of the session on <paramref name="serverName"/>, shown as <paramref name="label"/>.</summary>
		public WorkspaceJob(string serverName, string code, string label)
			: base(null, serverName, code, label)
		{
		}
	}
}
