using System;

namespace GARRETRA.EG.JobManagement
{
	/// <summary>
	/// A server session starts: a handler sets the code to run in it first.
	/// </summary>
	public class WorkspaceServerInitializationEventArgs : EventArgs
	{
		/// <summary>Creates the arguments.</summary>
		public WorkspaceServerInitializationEventArgs(string serverName)
		{
			ServerName = serverName;
			InitializationCode = string.Empty;
		}

		/// <summary>The server whose session starts.</summary>
		public string ServerName { get; private set; }

		/// <summary>The code to run when the session starts (none when empty).</summary>
		public string InitializationCode { get; set; }
	}
}
