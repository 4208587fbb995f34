// Stand-in for the maker's GARRETRA.Shared library: the error raised when a described object (file, server object) is not there.
using System;

namespace GARRETRA.Shared.Exceptions
{
	/// <summary>
	/// A file or server object that a descriptor names does not exist.
	/// </summary>
	public class ObjectNotFoundException : Exception
	{
		/// <summary>Makes the exception with the message shown to the user.</summary>
		public ObjectNotFoundException(string message)
			: base(message)
		{
		}
	}
}
