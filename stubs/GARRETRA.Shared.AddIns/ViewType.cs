// Stand-in for the maker's GARRETRA.Shared.AddIns library: the views a task offers.
using System;

namespace GARRETRA.Shared.AddIns
{
	/// <summary>
	/// A view of a task's settings.
	/// </summary>
	public enum ViewType
	{
		/// <summary>The task's own dialog.</summary>
		Dialog,
		/// <summary>The plain-language summary of what the task does.</summary>
		NaturalLanguage
	}
}
