using System;

namespace GARRETRA.EG.SDS.Metadata
{
	/// <summary>
	/// A failure of the metadata profiles or of the metadata server.
	/// </summary>
	public class MetadataException : Exception
	{
		/// <summary>Creates the exception.</summary>
		public MetadataException(eErrorCodes errorCode, string message)
			: this(errorCode, message, null)
		{
		}

		/// <summary>Creates the exception with its cause.</summary>
		public MetadataException(eErrorCodes errorCode, string message, Exception innerException)
			: base(message, innerException)
		{
			ErrorCode = errorCode;
		}

		/// <summary>What went wrong.</summary>
		public eErrorCodes ErrorCode { get; private set; }
	}
}
