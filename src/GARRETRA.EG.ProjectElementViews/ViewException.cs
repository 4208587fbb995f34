using System;

namespace GARRETRA.EG.ProjectElementViews
{
	/// <summary>
	/// Raised when a view cannot show its element (missing element, unreadable file or data).
	/// </summary>
	public class ViewException : Exception
	{
		/// <summary>
		/// Creates the exception with its message.
		/// </summary>
		public ViewException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Creates the exception with its message and the error that caused it.
		/// </summary>
		public ViewException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
