// Stand-in for the maker's GARRETRA.Shared library: Filespace, a place the program's file dialogs browse (this computer,
// the servers, the metadata folders, the project).
using System;
using System.Collections.Generic;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;

namespace GARRETRA.Shared.FileSelectionDialogs.Filespaces
{
	/// <summary>
	/// A place the file dialogs browse. Its items are descriptors; a container item is a location that can be opened.
	/// </summary>
	public abstract class Filespace : IDisposable
	{
		/// <summary>The name shown in the dialog's "Look in" list.</summary>
		public abstract string Name { get; }

		/// <summary>The items at <paramref name="location"/> (null: the top of the filespace).</summary>
		protected internal virtual IList<DNADecoder> GetItems(DNADecoder location)
		{
			return new DNADecoder[0];
		}

		/// <summary>True when the item is a location that holds items.</summary>
		protected internal virtual bool IsContainer(DNADecoder item)
		{
			return item.Type == DNADecoder.eTypes.SERVER || item.Type == DNADecoder.eTypes.table
				|| item.Type == DNADecoder.eTypes.GARRETRA_DF_FOLDER || item.Type == DNADecoder.eTypes.GARRETRA_IE_FOLDER;
		}

		/// <summary>Where a file named <paramref name="fileName"/> is saved at <paramref name="location"/>; null when it cannot be saved there.</summary>
		protected internal virtual SaveAsPath GetSaveAsPath(DNADecoder location, string fileName)
		{
			return null;
		}

		/// <summary>Releases what the filespace holds.</summary>
		public virtual void Dispose()
		{
		}
	}
}
