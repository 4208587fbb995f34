using System;

namespace GARRETRA.EG.DataAccess.Credentials
{
	/// <summary>
	/// The password levels of a protected data set.
	/// </summary>
	public enum DataSetPassword
	{
		/// <summary>The password that allows changing or deleting the data set.</summary>
		Alter
	}
}
