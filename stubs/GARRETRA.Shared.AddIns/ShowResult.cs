// Stand-in for the maker's GARRETRA.Shared.AddIns library: how the user closed a task's dialog.
using System;

namespace GARRETRA.Shared.AddIns
{
	/// <summary>
	/// How a task dialog was closed.
	/// </summary>
	public enum ShowResult
	{
		/// <summary>The user canceled: nothing changes.</summary>
		Canceled,
		/// <summary>The user accepted and asked to run the task.</summary>
		Run,
		/// <summary>The user closed the dialog and asked to remove the task from the project.</summary>
		CloseAndRemove
	}
}
