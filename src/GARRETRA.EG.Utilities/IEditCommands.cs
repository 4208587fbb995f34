using System;

namespace GARRETRA.EG.Utilities
{
	/// <summary>
	/// Edit menu commands of the view that has the focus.
	/// </summary>
	public interface IEditCommands
	{
		/// <summary>True when the view can search.</summary>
		bool CanFind { get; }

		/// <summary>True when the view can replace text.</summary>
		bool CanReplace { get; }

		/// <summary>True when the view can format its code.</summary>
		bool CanFormatCode { get; }

		/// <summary>Undoes the last change.</summary>
		void Undo();

		/// <summary>Redoes the last undone change.</summary>
		void Redo();

		/// <summary>Cuts the selection.</summary>
		void Cut();

		/// <summary>Copies the selection.</summary>
		void Copy();

		/// <summary>Pastes the clipboard.</summary>
		void Paste();

		/// <summary>Deletes the selection.</summary>
		void Delete();

		/// <summary>Selects everything.</summary>
		void SelectAll();

		/// <summary>Clears everything.</summary>
		void ClearAll();

		/// <summary>Searches.</summary>
		void Find();

		/// <summary>Replaces text.</summary>
		void Replace();

		/// <summary>Formats the code.</summary>
		void FormatCode();

		/// <summary>Goes to a line.</summary>
		void GoTo();
	}
}
