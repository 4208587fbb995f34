using System;

namespace GARRETRA.EG.StoredProcessAuthoring
{
	/// <summary>
	/// How the stored process dialog (or a code update) ended.
	/// </summary>
	public enum StoredProcessManagerResult
	{
		/// <summary>Nothing was saved.</summary>
		Cancel,
		/// <summary>Saved.</summary>
		Save_Close,
		/// <summary>Saved; run it now.</summary>
		Save_Run
	}
}
