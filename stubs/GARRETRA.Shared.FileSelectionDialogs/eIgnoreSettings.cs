// Stand-in for the maker's GARRETRA.Shared library: which remembered dialog settings a file dialog does not restore.
using System;

namespace GARRETRA.Shared.FileSelectionDialogs
{
	/// <summary>
	/// The remembered settings a file dialog does not restore.
	/// </summary>
	public enum eIgnoreSettings
	{
		/// <summary>Restore everything.</summary>
		None,
		/// <summary>Do not restore the chosen filter.</summary>
		Filters
	}
}
