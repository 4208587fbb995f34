using System;

namespace GARRETRA.EG.Options
{
	/// <summary>
	/// Where results of a format are shown.
	/// </summary>
	public enum ViewerType
	{
		/// <summary>In the preferred external program.</summary>
		External,
		/// <summary>In the program's own browser.</summary>
		IEInEG,
		/// <summary>In the view the system provides for the format.</summary>
		System,
		/// <summary>Not chosen: the result opens among the project's views.</summary>
		Unspecified
	}
}
