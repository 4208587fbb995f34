using System;

namespace GARRETRA.EG.SDS.Metadata
{
	/// <summary>
	/// The state of the metadata profiles' settings.
	/// </summary>
	public enum eState
	{
		/// <summary>Read (or absent: no profile defined).</summary>
		OK,
		/// <summary>The profiles file could not be read.</summary>
		CONFIG_ERROR
	}
}
