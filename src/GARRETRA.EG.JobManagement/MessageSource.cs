using System;

namespace GARRETRA.EG.JobManagement
{
	/// <summary>
	/// Where a job message came from.
	/// </summary>
	public enum MessageSource
	{
		/// <summary>A stored process server.</summary>
		StoredProcess,
		/// <summary>A workspace (analytics server session).</summary>
		Workspace
	}
}
