using System;

namespace GARRETRA.EG.JobManagement
{
	public static class JobManager
	{
	}
}
