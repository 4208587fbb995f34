using System;

namespace GARRETRA.EG.DataAccess.Credentials
{
	/// <summary>
	/// A request for a password of a protected data set. The handler fills
	/// <see cref="Credentials"/> and clears <see cref="Cancel"/> when the user confirms.
	/// </summary>
	public class DataSetPromptEventArgs : EventArgs
	{
		/// <summary>
		/// Creates the request.
		/// </summary>
		/// <param name="resource">the data set</param>
		/// <param name="credentials">receives the password</param>
		/// <param name="retry">true when the previous password was not accepted</param>
		/// <param name="password">the password level asked for</param>
		public DataSetPromptEventArgs(Resource resource, DataSetCredentials credentials, bool retry, DataSetPassword password)
		{
			if (resource == null)
			{
				throw new ArgumentNullException("resource");
			}
			if (credentials == null)
			{
				throw new ArgumentNullException("credentials");
			}
			Resource = resource;
			Credentials = credentials;
			Retry = retry;
			Password = password;
			Cancel = true;
		}

		/// <summary>The data set.</summary>
		public Resource Resource { get; private set; }

		/// <summary>The passwords entered.</summary>
		public DataSetCredentials Credentials { get; private set; }

		/// <summary>True when the previous password was not accepted.</summary>
		public bool Retry { get; private set; }

		/// <summary>The password level asked for.</summary>
		public DataSetPassword Password { get; private set; }

		/// <summary>True until the user has confirmed the password.</summary>
		public bool Cancel { get; set; }
	}
}
