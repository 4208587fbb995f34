using System;

namespace GARRETRA.EG.Options
{
	/// <summary>
	/// Whether the results of a rerun replace the earlier results.
	/// </summary>
	public enum ReplaceMode
	{
		/// <summary>Replace them without asking.</summary>
		Always,
		/// <summary>Ask the user.</summary>
		Ask,
		/// <summary>Keep them.</summary>
		Never
	}
}
