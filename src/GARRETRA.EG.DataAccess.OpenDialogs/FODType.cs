using System;

namespace GARRETRA.EG.DataAccess.OpenDialogs
{
	/// <summary>
	/// The places a file open or save dialog offers (flags; Unknown lets the dialog choose).
	/// </summary>
	[Flags]
	public enum FODType
	{
		/// <summary>Not chosen: the dialog offers its default places.</summary>
		Unknown = 0,
		/// <summary>This computer's file system.</summary>
		Local = 1,
		/// <summary>The servers' files and libraries.</summary>
		Server = 2,
		/// <summary>The items of the open project.</summary>
		Project = 4
	}
}
