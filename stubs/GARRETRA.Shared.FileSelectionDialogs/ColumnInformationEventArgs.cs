// Stand-in for the maker's GARRETRA.Shared library: the question the open dialog asks about a data item's columns.
using System;
using System.Collections.Generic;

namespace GARRETRA.Shared.FileSelectionDialogs
{
	/// <summary>
	/// Asks for the columns of the data item selected in the open dialog; the handler fills <see cref="Columns"/>.
	/// </summary>
	public class ColumnInformationEventArgs : EventArgs
	{
		/// <summary>Makes the question about <paramref name="decoder"/>.</summary>
		public ColumnInformationEventArgs(DNADecoder decoder, bool useLabels)
		{
			Decoder = decoder;
			UseLabels = useLabels;
			Columns = new List<string>();
		}

		/// <summary>The selected data item.</summary>
		public DNADecoder Decoder { get; private set; }

		/// <summary>Whether column labels are wanted instead of names.</summary>
		public bool UseLabels { get; private set; }

		/// <summary>The columns, filled by the handler.</summary>
		public List<string> Columns { get; private set; }
	}
}
