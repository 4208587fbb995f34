// Stand-in for the maker's GARRETRA.Shared library: Filters, the file-type filters of the program's file dialogs.
using System;

namespace GARRETRA.Shared
{
	/// <summary>
	/// The file-type filters FODFilters.Filter joins into a dialog filter string.
	/// </summary>
	public enum Filters
	{
		/// <summary>All files (the zero value: default(Filters)).</summary>
		All = 0,
		/// <summary>Project files.</summary>
		ProjectFile,
		/// <summary>Program files.</summary>
		FileDisplayFilter,
		/// <summary>Stored process files.</summary>
		StoredProcess,
		/// <summary>Every data type the program opens (native data sets, Excel, text, HTML, ...).</summary>
		ODS,
		/// <summary>Information map files.</summary>
		ImportInfoMapFile,
		/// <summary>Excel workbooks and Lotus worksheets.</summary>
		XLSorLIB,
		/// <summary>Comma-separated text.</summary>
		CSV,
		/// <summary>Tab-separated text.</summary>
		TAB,
		/// <summary>Data files (.dat).</summary>
		DAT,
		/// <summary>Text files.</summary>
		TXT,
		/// <summary>Stacked data files (.stk).</summary>
		STACKED,
		/// <summary>Formatted (print) text files (.prn).</summary>
		CLASSIC,
		/// <summary>HTML files.</summary>
		HTML,
		/// <summary>Programs for the hosted edition (program and text files).</summary>
		ForProsWebProgs,
		/// <summary>Excel workbooks.</summary>
		Excel,
		/// <summary>Space-delimited text files.</summary>
		TextSpace
	}
}
