using System;

namespace GARRETRA.EG.Controls.Parameters
{
	/// <summary>
	/// The sources a prompt's values can be loaded from; combined as flags to say which are offered.
	/// </summary>
	[Flags]
	public enum LoadValueOptionType
	{
		/// <summary>A data file on this computer.</summary>
		File = 1,
		/// <summary>A data set on a server.</summary>
		Server = 2,
		/// <summary>Data of the project.</summary>
		Project = 4
	}
}
