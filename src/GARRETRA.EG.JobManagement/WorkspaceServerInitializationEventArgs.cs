using System;

namespace GARRETRA.EG.JobManagement
{
	public class WorkspaceServerInitializationEventArgs : EventArgs
	{
	}
}
