// Stand-in for the maker's GARRETRA.Shared.MSOffice library: the version of an installed Office application.
using System;

namespace GARRETRA.Shared.MSOffice
{
	/// <summary>
	/// The version of an Office application; UNKNOWN when it is not installed.
	/// </summary>
	public enum OfficeVersion
	{
		/// <summary>Not installed or not recognised.</summary>
		UNKNOWN
	}
}
