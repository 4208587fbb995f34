// Stand-in for the maker's GARRETRA.EnhancedEditor library: why an edit of the document was refused.
using System;

namespace GARRETRA.EnhancedEditor
{
	/// <summary>
	/// The reason an edit was refused.
	/// </summary>
	public enum DocumentEditResult
	{
		/// <summary>The document is read-only.</summary>
		ReadOnly
	}
}
