using System;

namespace GARRETRA.EG.JobManagement
{
	public class Job
	{
	}
}
