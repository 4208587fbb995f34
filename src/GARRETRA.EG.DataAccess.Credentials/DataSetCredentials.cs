using System;

namespace GARRETRA.EG.DataAccess.Credentials
{
	/// <summary>
	/// The passwords of a protected data set.
	/// </summary>
	public class DataSetCredentials
	{
		/// <summary>The ALTER password.</summary>
		public string Alter { get; set; }

		internal DataSetCredentials Clone()
		{
			return (DataSetCredentials)MemberwiseClone();
		}
	}
}
