// Stand-in for the maker's GARRETRA.EnhancedEditor library: where the editor's caret is.
using System;

namespace GARRETRA.EnhancedEditor
{
	/// <summary>
	/// The caret's position in the editor.
	/// </summary>
	public class CaretPositionEventArgs : EventArgs
	{
		/// <summary>Makes the position (1-based line and column).</summary>
		public CaretPositionEventArgs(int line, int column)
		{
			Line = line;
			Column = column;
		}

		/// <summary>The line (1-based).</summary>
		public int Line { get; private set; }

		/// <summary>The column (1-based).</summary>
		public int Column { get; private set; }
	}
}
