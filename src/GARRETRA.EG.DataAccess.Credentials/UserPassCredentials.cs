using System;

namespace GARRETRA.EG.DataAccess.Credentials
{
	/// <summary>
	/// A user name and password.
	/// </summary>
	public class UserPassCredentials
	{
		/// <summary>The user name.</summary>
		public string UserName { get; set; }

		/// <summary>The password.</summary>
		public string Password { get; set; }

		internal UserPassCredentials Clone()
		{
			return (UserPassCredentials)MemberwiseClone();
		}
	}
}
