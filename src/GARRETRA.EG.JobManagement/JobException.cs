using System;

namespace GARRETRA.EG.JobManagement
{
	/// <summary>
	/// A job cannot be submitted or run.
	/// </summary>
	public class JobException : Exception
	{
		/// <summary>Creates the exception.</summary>
		public JobException(string message)
			: base(message)
		{
		}
	}
}
