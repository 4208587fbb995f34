// Stand-in for the maker's GARRETRA.EnhancedEditor library: an edit the editor refused.
using System;

namespace GARRETRA.EnhancedEditor
{
	/// <summary>
	/// An edit was refused; <see cref="DocumentEditResult"/> says why.
	/// </summary>
	public class DocumentEditResultEventArgs : EventArgs
	{
		/// <summary>Makes the event data.</summary>
		public DocumentEditResultEventArgs(DocumentEditResult result)
		{
			DocumentEditResult = result;
		}

		/// <summary>Why the edit was refused.</summary>
		public DocumentEditResult DocumentEditResult { get; private set; }
	}
}
