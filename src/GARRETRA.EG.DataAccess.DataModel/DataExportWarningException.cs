using System;

namespace GARRETRA.EG.DataAccess.DataModel
{
	/// <summary>
	/// Data could not be written, for a reason the user can fix (the target is in use).
	/// </summary>
	[Serializable]
	public class DataExportWarningException : DataModelException
	{
		/// <summary>Creates the exception.</summary>
		public DataExportWarningException(string message) : base(message)
		{
		}

		/// <summary>Creates the exception with its cause.</summary>
		public DataExportWarningException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
