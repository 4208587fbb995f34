using System;

namespace GARRETRA.EG.DataAccess.Credentials
{
	/// <summary>
	/// The kinds of resource that may need credentials.
	/// </summary>
	public enum ResourceType
	{
		/// <summary>A server (user name and password).</summary>
		Server,
		/// <summary>A protected data set (its password).</summary>
		DataSet
	}
}
