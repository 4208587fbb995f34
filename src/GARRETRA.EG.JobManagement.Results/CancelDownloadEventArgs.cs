using System;

namespace GARRETRA.EG.JobManagement.Results
{
	public class CancelDownloadEventArgs : EventArgs
	{
	}
}
