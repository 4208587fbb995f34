using System;

namespace GARRETRA.EG.SDS
{
	/// <summary>
	/// A failure of the server model (connection, missing object, ...).
	/// </summary>
	public class SDSException : Exception
	{
		/// <summary>Creates the exception.</summary>
		public SDSException(eErrorCodes errorCode, string message)
			: this(errorCode, message, null)
		{
		}

		/// <summary>Creates the exception with its cause.</summary>
		public SDSException(eErrorCodes errorCode, string message, Exception innerException)
			: base(message, innerException)
		{
			ErrorCode = errorCode;
		}

		/// <summary>What went wrong.</summary>
		public eErrorCodes ErrorCode { get; private set; }
	}
}
