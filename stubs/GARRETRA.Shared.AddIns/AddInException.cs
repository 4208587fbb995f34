// Stand-in for the maker's GARRETRA.Shared.AddIns library: the error an add-in (task) raises.
using System;

namespace GARRETRA.Shared.AddIns
{
	/// <summary>
	/// An add-in (task) failed; <see cref="Type"/> says how.
	/// </summary>
	public class AddInException : Exception
	{
		/// <summary>Makes the exception.</summary>
		public AddInException(ErrorType type, string message)
			: this(type, message, null)
		{
		}

		/// <summary>Makes the exception with its cause.</summary>
		public AddInException(ErrorType type, string message, Exception innerException)
			: base(message, innerException)
		{
			Type = type;
		}

		/// <summary>How the add-in failed.</summary>
		public ErrorType Type { get; private set; }
	}
}
