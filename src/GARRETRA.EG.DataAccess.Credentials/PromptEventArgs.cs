using System;

namespace GARRETRA.EG.DataAccess.Credentials
{
	/// <summary>
	/// A request for the user name and password of a resource. The handler fills
	/// <see cref="Credentials"/> and clears <see cref="Cancel"/> when the user confirms.
	/// </summary>
	public class PromptEventArgs : EventArgs
	{
		/// <summary>
		/// Creates the request.
		/// </summary>
		/// <param name="resource">the resource that needs the credentials</param>
		/// <param name="credentials">receives the answer; its user name is the one proposed</param>
		/// <param name="retry">true when the previous credentials were not accepted</param>
		public PromptEventArgs(Resource resource, UserPassCredentials credentials, bool retry)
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
			Cancel = true;
		}

		/// <summary>The resource that needs the credentials.</summary>
		public Resource Resource { get; private set; }

		/// <summary>The credentials entered.</summary>
		public UserPassCredentials Credentials { get; private set; }

		/// <summary>True when the previous credentials were not accepted.</summary>
		public bool Retry { get; private set; }

		/// <summary>True until the user has confirmed the credentials.</summary>
		public bool Cancel { get; set; }
	}
}
