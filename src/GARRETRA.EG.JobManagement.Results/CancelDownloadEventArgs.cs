using System;
using System.ComponentModel;

namespace GARRETRA.EG.JobManagement.Results
{
	/// <summary>
	/// A result is about to be downloaded: a handler may cancel a download that is too large.
	/// </summary>
	public class CancelDownloadEventArgs : CancelEventArgs
	{
		/// <summary>Creates the arguments.</summary>
		public CancelDownloadEventArgs(long totalBytes)
		{
			TotalBytes = totalBytes;
		}

		/// <summary>The size of the download.</summary>
		public long TotalBytes { get; private set; }
	}
}
