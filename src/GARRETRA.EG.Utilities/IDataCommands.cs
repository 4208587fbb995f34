using System;

namespace GARRETRA.EG.Utilities
{
	/// <summary>
	/// Data menu commands of the view that has the focus (a data grid).
	/// </summary>
	public interface IDataCommands
	{
		/// <summary>Switches between read-only and update mode.</summary>
		void ReadOnly();

		/// <summary>Hides the selected rows.</summary>
		void HideRows();

		/// <summary>Shows the hidden rows.</summary>
		void ShowRows();

		/// <summary>Keeps the selected rows in view while scrolling.</summary>
		void HoldRows();

		/// <summary>Releases the held rows.</summary>
		void FreeRows();

		/// <summary>Sets the row height.</summary>
		void RowHeight();

		/// <summary>Inserts rows.</summary>
		void InsertRows();

		/// <summary>Appends a row.</summary>
		void AppendRow();

		/// <summary>Shows the hidden columns.</summary>
		void ShowColumns();

		/// <summary>Keeps the selected columns in view while scrolling.</summary>
		void HoldColumns();

		/// <summary>Hides the selected columns.</summary>
		void HideColumns();

		/// <summary>Releases the held columns.</summary>
		void FreeColumns();

		/// <summary>Sets the column width.</summary>
		void ColumnWidth();

		/// <summary>Inserts columns.</summary>
		void InsertColumns();
	}
}
