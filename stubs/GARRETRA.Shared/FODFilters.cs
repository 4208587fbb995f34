// Stand-in for the maker's GARRETRA.Shared library: FODFilters, the filter strings ("Name|*.ext" pairs) of the
// program's open and save dialogs. Its filters follow the older src/GARRETRA.EG.JalraLin/FODFilters.cs.
using System;
using System.Text;
using GARRETRA.EG.ProjectElements;

namespace GARRETRA.Shared
{
	/// <summary>
	/// The filter strings of the file dialogs: "Name|pattern" pairs joined with '|', as FileDialog.Filter takes them.
	/// </summary>
	public static class FODFilters
	{
		private const string GarretraData = "Native Data Sets (*.garretra7bdat)|*.garretra7bdat";
		private const string GarretraDataV6 = "Version 6 Data Sets (*.sd2)|*.sd2";
		private const string MSExcel = "Microsoft Excel Files (*.xls;*.xlsx)|*.xls;*.xlsx";
		private const string MSAccess = "Microsoft Access Files (*.mdb;*.accdb)|*.mdb;*.accdb";
		private const string DBase = "dBASE Files (*.dbf)|*.dbf";
		private const string Lotus = "Lotus 1-2-3 Files (*.wk1;*.wk3;*.wk4)|*.wk1;*.wk3;*.wk4";
		private const string Paradox = "Paradox Files (*.db)|*.db";
		private const string AllText = "Text Files (*.txt;*.csv;*.tab;*.dat)|*.txt;*.csv;*.tab;*.dat";
		private const string Html = "HTML Files (*.htm;*.html)|*.htm;*.html";
		private const string Program = "Program Files (*.garretra)|*.garretra";
		private const string Text = "Text Files (*.txt)|*.txt";

		/// <summary>The filter string of the given filters, joined in order.</summary>
		public static string Filter(params Filters[] filters)
		{
			StringBuilder sb = new StringBuilder();
			foreach (Filters filter in filters)
			{
				if (sb.Length > 0)
				{
					sb.Append('|');
				}
				sb.Append(FilterOf(filter));
			}
			return sb.ToString();
		}

		/// <summary>The filter string of one filter, followed by "All Files" when <paramref name="includeAllFiles"/> is set.</summary>
		public static string Filter(Filters filter, bool includeAllFiles)
		{
			return includeAllFiles ? Filter(filter, Filters.All) : Filter(filter);
		}

		/// <summary>The filters of the Open Data dialog: all data types together, then each data type, then all files.</summary>
		public static string OpenDataFilters
		{
			get { return DataFilters + "|" + FilterOf(Filters.All); }
		}

		/// <summary>The filters of the general Open dialog: all files, projects, programs, reports, data, scripts and logs.</summary>
		public static string AllFileTypesFilters
		{
			get
			{
				return string.Join("|", new string[] { FilterOf(Filters.All), FilterOf(Filters.ProjectFile), Program,
					"Report Files (*.srx)|*.srx", DataFilters, "VBScript Files (*.vbs)|*.vbs", "Log Files (*.log)|*.log", "Listing Files (*.lst)|*.lst" });
			}
		}

		/// <summary>The "Open As" choices of the general Open dialog, matching <see cref="AllOpenAsValues"/>.</summary>
		public static string[] AllOpenAsDisplayNames
		{
			get { return new string[] { "Auto", "Data", "File", "HTML", "Microsoft Excel", "Image", "External program" }; }
		}

		/// <summary>The ways of opening that <see cref="AllOpenAsDisplayNames"/> name, in the same order.</summary>
		public static OpenAs[] AllOpenAsValues
		{
			get { return new OpenAs[] { OpenAs.Default, OpenAs.OpenAsData, OpenAs.File, OpenAs.HTML, OpenAs.Excel, OpenAs.Frame, OpenAs.External }; }
		}

		/// <summary>The formats data can be saved in; the native data set formats only when <paramref name="includeGarretraFormats"/> is set.</summary>
		public static string GetDataSaveAsFilters(bool includeGarretraFormats)
		{
			StringBuilder sb = new StringBuilder();
			if (includeGarretraFormats)
			{
				sb.Append(GarretraData).Append('|').Append(GarretraDataV6).Append('|');
			}
			sb.Append(string.Join("|", new string[] { MSExcel, MSAccess, DBase, "Lotus 1-2-3 Release 4 Files (*.wk4)|*.wk4",
				"Lotus 1-2-3 Release 3 Files (*.wk3)|*.wk3", "Lotus 1-2-3 Release 1 Files (*.wk1)|*.wk1", Paradox,
				FilterOf(Filters.CSV), Text, FilterOf(Filters.TAB), FilterOf(Filters.TextSpace), "HTML Files (*.htm)|*.htm", "HTML Files (*.html)|*.html" }));
			return sb.ToString();
		}

		private static string DataFilters
		{
			get { return string.Join("|", new string[] { FilterOf(Filters.ODS), GarretraData, MSExcel, MSAccess, DBase, Lotus, Paradox, AllText, Html }); }
		}

		private static string FilterOf(Filters filter)
		{
			switch (filter)
			{
				case Filters.ProjectFile: return "Project Files (*.egp)|*.egp";
				case Filters.FileDisplayFilter: return Program;
				case Filters.StoredProcess: return "Stored Processes (*.spk)|*.spk";
				case Filters.ODS: return "All Data Files|*.garretra7bdat;*.sd2;*.xls;*.xlsx;*.mdb;*.accdb;*.dbf;*.wk1;*.wk3;*.wk4;*.db;*.txt;*.csv;*.tab;*.dat;*.htm;*.html";
				case Filters.ImportInfoMapFile: return "Information Maps (*.xml)|*.xml";
				case Filters.XLSorLIB: return "Microsoft Excel and Lotus Files (*.xls;*.xlsx;*.wk1;*.wk3;*.wk4)|*.xls;*.xlsx;*.wk1;*.wk3;*.wk4";
				case Filters.CSV: return "Comma Delimited Text Files (*.csv)|*.csv";
				case Filters.TAB: return "Tab Delimited Text Files (*.tab;*.tsv)|*.tab;*.tsv";
				case Filters.DAT: return "Data Files (*.dat)|*.dat";
				case Filters.TXT: return Text;
				case Filters.STACKED: return "Stacked Data Files (*.stk)|*.stk";
				case Filters.CLASSIC: return "Formatted Text Files (*.prn)|*.prn";
				case Filters.HTML: return Html;
				case Filters.ForProsWebProgs: return "Programs and Text Files (*.garretra;*.txt)|*.garretra;*.txt";
				case Filters.Excel: return MSExcel;
				case Filters.TextSpace: return "Space Delimited Text Files (*.txt)|*.txt";
				default: return "All Files (*.*)|*.*";
			}
		}
	}
}
