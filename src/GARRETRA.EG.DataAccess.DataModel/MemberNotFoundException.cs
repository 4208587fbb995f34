using System;

namespace GARRETRA.EG.DataAccess.DataModel
{
	/// <summary>
	/// The data set (member) is not in its library or folder.
	/// </summary>
	[Serializable]
	public class MemberNotFoundException : DataModelException
	{
		/// <summary>Creates the exception.</summary>
		public MemberNotFoundException(string message) : base(message)
		{
		}

		/// <summary>Creates the exception with its cause.</summary>
		public MemberNotFoundException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
