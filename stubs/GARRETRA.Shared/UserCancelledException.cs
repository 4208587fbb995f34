// Stand-in for the maker's GARRETRA.Shared library: the error raised when the user cancels a prompt (e.g. for credentials).
using System;

namespace GARRETRA.Shared
{
	/// <summary>
	/// The user canceled the operation.
	/// </summary>
	public class UserCancelledException : Exception
	{
		/// <summary>Makes the exception.</summary>
		public UserCancelledException()
			: base("The operation was canceled by the user.")
		{
		}
	}
}
