// Stand-in for the maker's GARRETRA.Shared.AddIns library: the kinds of add-in failures.
using System;

namespace GARRETRA.Shared.AddIns
{
	/// <summary>
	/// The kind of an <see cref="AddInException"/>.
	/// </summary>
	public enum ErrorType
	{
		/// <summary>The add-in could not be loaded.</summary>
		FailedToLoad,
		/// <summary>The add-in was loaded but failed while running.</summary>
		FailedToExecute,
		/// <summary>The server reported an error.</summary>
		Server,
		/// <summary>The connection to the server failed.</summary>
		ConnectionFailed,
		/// <summary>The user canceled.</summary>
		UserCanceled,
		/// <summary>The add-in has shown and reported the error itself.</summary>
		DisplayAndReportException
	}
}
