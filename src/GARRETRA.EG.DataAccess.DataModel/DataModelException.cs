using System;

namespace GARRETRA.EG.DataAccess.DataModel
{
	/// <summary>
	/// Reading or locating data failed.
	/// </summary>
	[Serializable]
	public class DataModelException : Exception
	{
		/// <summary>Creates the exception.</summary>
		public DataModelException(string message) : base(message)
		{
		}

		/// <summary>Creates the exception with its cause.</summary>
		public DataModelException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
