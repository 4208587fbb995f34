using System;

namespace GARRETRA.EG.JobManagement
{
	public class JobQueueEventArgs : EventArgs
	{
	}
}
