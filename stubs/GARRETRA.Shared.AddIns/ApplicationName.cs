// Stand-in for the maker's GARRETRA.Shared.AddIns library: the host applications the add-in registry serves.
using System;

namespace GARRETRA.Shared.AddIns
{
	/// <summary>
	/// The application whose add-ins the registry reads.
	/// </summary>
	public enum ApplicationName
	{
		/// <summary>This program.</summary>
		ENTERPRISE_GUIDE
	}
}
