using System;
using System.IO;
using GARRETRA.Shared;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// Decides, from their names, how files are added to the project: as data, as a file of a given
	/// kind, or not at all.
	/// </summary>
	public static class ExternalFileFilters
	{
		private static readonly string[] s_ExcelTypes = { "XLS", "XLSX", "XLSM", "XLSB" };
		private static readonly string[] s_AccessTypes = { "MDB", "ACCDB" };
		private static readonly string[] s_DBaseTypes = { "DBF" };
		private static readonly string[] s_ParadoxTypes = { "DB" };
		private static readonly string[] s_LotusTypes = { "WK1", "WK3", "WK4", "123" };
		private static readonly string[] s_TextTypes = { "TXT", "CSV", "TAB", "DAT", "ASC", "PRN" };
		private static readonly string[] s_HtmlTypes = { "HTM", "HTML", "MHT" };
		private static readonly string[] s_ImageTypes = { "PNG", "JPG", "JPEG", "GIF", "BMP" };
		private static readonly string[] s_ProgramTypes = { "GARRETRA", "SAS" };
		private static readonly string[] s_OfficeTypes = { "DOC", "DOCX", "PPT", "PPTX" };
		private static readonly string[] s_VbaTypes = { "XLA", "XLAM", "BAS" };

		/// <summary>True when the file type (extension without dot) is an Excel workbook.</summary>
		public static bool IsExcelFile(string type)
		{
			return Is(type, s_ExcelTypes);
		}

		/// <summary>True when the file type is an Access database.</summary>
		public static bool IsAccessFile(string type)
		{
			return Is(type, s_AccessTypes);
		}

		/// <summary>True when the file type is a dBase table.</summary>
		public static bool IsDBaseFile(string type)
		{
			return Is(type, s_DBaseTypes);
		}

		/// <summary>True when the file type is a Paradox table.</summary>
		public static bool IsParadoxFile(string type)
		{
			return Is(type, s_ParadoxTypes);
		}

		/// <summary>True when the file type is a Lotus worksheet.</summary>
		public static bool IsLotusFile(string type)
		{
			return Is(type, s_LotusTypes);
		}

		/// <summary>True when the file name is a delimited or plain text file.</summary>
		public static bool IsTextFile(string fileName)
		{
			return Is(TypeOf(fileName), s_TextTypes);
		}

		/// <summary>True when the file name is an HTML page.</summary>
		public static bool IsHtmlFile(string fileName)
		{
			return Is(TypeOf(fileName), s_HtmlTypes);
		}

		/// <summary>True when the decoder names a database or spreadsheet file.</summary>
		public static bool IsDBFile(DNADecoder decoder)
		{
			if (decoder == null)
			{
				return false;
			}
			string type = decoder.GetProperty(DNADecoder.eProperties.IMPLEMENTATION_TYPE);
			return IsExcelFile(type) || IsAccessFile(type) || IsDBaseFile(type) || IsParadoxFile(type) || IsLotusFile(type);
		}

		/// <summary>True when the decoder names data: a data set of a server, or a data file.</summary>
		public static bool IsDataFile(DNADecoder decoder)
		{
			if (decoder == null)
			{
				return false;
			}
			switch (decoder.Type)
			{
				case DNADecoder.eTypes.GARRETRA_DA_SASDAT:
				case DNADecoder.eTypes.GARRETRA_DA_VIEWITEM:
				case DNADecoder.eTypes.GARRETRA_DS_TDATA:
				case DNADecoder.eTypes.GARRETRA_DS_OMDATASET:
					return true;
			}
			return IsDBFile(decoder) || IsTextFile(decoder.Name) || IsHtmlFile(decoder.Name);
		}

		/// <summary>True when the file can be imported into a data set.</summary>
		public static bool CanImport(DNADecoder decoder)
		{
			return decoder != null && (IsDBFile(decoder) || IsTextFile(decoder.Name));
		}

		/// <summary>How the file is added when it is opened.</summary>
		public static OpenAs DetermineOpenAs(DNADecoder decoder)
		{
			if (decoder == null)
			{
				throw new ArgumentNullException("decoder");
			}
			string type = decoder.GetProperty(DNADecoder.eProperties.IMPLEMENTATION_TYPE);
			if (type == "EGP")
			{
				return OpenAs.External;
			}
			if (decoder.Type == DNADecoder.eTypes.LOG_FILE_ID || type == "LOG")
			{
				return OpenAs.OpenAsOnDemandLog;
			}
			if (IsDataFile(decoder) && !IsHtmlFile(decoder.Name))
			{
				return OpenAs.OpenAsData;
			}
			if (IsHtmlFile(decoder.Name))
			{
				return OpenAs.HTML;
			}
			if (Is(type, s_ImageTypes))
			{
				return OpenAs.Frame;
			}
			if (Is(type, s_ProgramTypes))
			{
				return OpenAs.Default;
			}
			return OpenAs.File;
		}

		/// <summary>The kind of content of the file.</summary>
		public static ExternalFileType GetImportFileType(DNADecoder decoder)
		{
			if (decoder == null)
			{
				throw new ArgumentNullException("decoder");
			}
			string type = decoder.GetProperty(DNADecoder.eProperties.IMPLEMENTATION_TYPE);
			if (IsHtmlFile(decoder.Name))
			{
				return ExternalFileType.HTML_DUMP;
			}
			switch (type)
			{
				case "PDF": return ExternalFileType.PDF;
				case "RTF": return ExternalFileType.RTF;
				case "SRX": return ExternalFileType.REPORT_DUMP;
				case "VBS": return ExternalFileType.VBScriptFile;
			}
			if (Is(type, s_ProgramTypes))
			{
				return ExternalFileType.CODE;
			}
			if (Is(type, s_VbaTypes))
			{
				return ExternalFileType.VBATOOL;
			}
			if (Is(type, s_OfficeTypes) || IsDBFile(decoder))
			{
				return ExternalFileType.PROGRAM;
			}
			return ExternalFileType.PLAINTEXT;
		}

		private static string TypeOf(string fileName)
		{
			return string.IsNullOrEmpty(fileName) ? string.Empty : Path.GetExtension(fileName).TrimStart('.');
		}

		private static bool Is(string type, string[] types)
		{
			return !string.IsNullOrEmpty(type) && Array.IndexOf(types, type.ToUpperInvariant()) >= 0;
		}
	}
}
