using System;

namespace GARRETRA.EG.JobManagement
{
	public class JobMessageEventArgs : EventArgs
	{
	}
}
