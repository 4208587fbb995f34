// Stand-in for the maker's GARRETRA.Shared library: the error of the mail (MAPI) interface.
using System;

namespace GARRETRA.Shared
{
	/// <summary>
	/// Sending mail through MAPI failed (or no mail program is installed).
	/// </summary>
	public class MapiException : Exception
	{
		/// <summary>Makes the exception.</summary>
		public MapiException(string message)
			: base(message)
		{
		}
	}
}
