using System;

namespace GARRETRA.EG.JobManagement
{
	public class JobException : Exception
	{
	}
}
