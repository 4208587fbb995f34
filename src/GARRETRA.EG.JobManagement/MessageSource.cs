using System;

namespace GARRETRA.EG.JobManagement
{
	public enum MessageSource
	{
		StoredProcess,
		Workspace
	}
}
