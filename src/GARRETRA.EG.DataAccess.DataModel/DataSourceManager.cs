using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using log4net;
using GARRETRA.EG.SDS.Model;
using GARRETRA.Shared;

namespace GARRETRA.EG.DataAccess.DataModel
{
	/// <summary>
	/// Locates and reads a data set: a data file on this machine or a server's file system,
	/// or a member of a server library (the file &lt;member&gt;.csv in the library's folder).
	/// Data are comma separated, the first line holding the column names.
	/// </summary>
	public class DataSourceManager
	{
		/// <summary>The extension of data files.</summary>
		public const string DataFileExtension = ".csv";

		private const int MaxNameLength = 32;
		private static readonly ILog _logger = LogManager.GetLogger(typeof(DataSourceManager));
		private readonly DNADecoder m_Decoder;

		/// <summary>
		/// Creates the manager of the data the descriptor names.
		/// </summary>
		public DataSourceManager(DNADecoder dec)
		{
			if (dec == null)
			{
				throw new ArgumentNullException("dec");
			}
			m_Decoder = dec;
		}

		/// <summary>
		/// Whether a text (.txt) export separates the values by spaces rather than tabs.
		/// </summary>
		public bool UseSpaceDelimiterOnTxtFileSaves { get; set; }

		/// <summary>
		/// True when the descriptor names a data set: a library member, or a data (.csv) file.
		/// </summary>
		public static bool IsADataFile(DNADecoder dec)
		{
			if (dec == null)
			{
				return false;
			}
			if (IsLibraryMember(dec))
			{
				return true;
			}
			string path = LocalPathOf(dec);
			return path != null && string.Equals(Path.GetExtension(path), DataFileExtension, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The name of the data as a table: the member name, or the file name made a valid
		/// name (letters, digits and underscores, not starting with a digit, at most 32 characters).
		/// </summary>
		public string TableName
		{
			get
			{
				if (IsLibraryMember(m_Decoder))
				{
					return m_Decoder.Name;
				}
				return MakeValidName(Path.GetFileNameWithoutExtension(m_Decoder.Name));
			}
		}

		/// <summary>
		/// The file that holds the data.
		/// </summary>
		/// <exception cref="DataModelException">The server or library is not known, or the descriptor names no data.</exception>
		public string FilePath
		{
			get
			{
				if (!IsLibraryMember(m_Decoder))
				{
					string path = LocalPathOf(m_Decoder);
					if (path == null)
					{
						throw new DataModelException(string.Format("{0} is not a data set.", m_Decoder.DisplayName));
					}
					return path;
				}

				string serverName = m_Decoder.GetProperty(DNADecoder.eProperties.server);
				string libref = m_Decoder.GetProperty(DNADecoder.eProperties.library).ToUpperInvariant();
				Collection servers = new Broker().Root.Servers;
				if (!servers.Contains(serverName))
				{
					throw new DataModelException(string.Format("The server '{0}' is not defined.", serverName));
				}
				Server server = (Server)servers[serverName];
				if (!server.Libraries.Contains(libref))
				{
					throw new DataModelException(string.Format("The library {0} is not assigned on server {1}.", libref, serverName));
				}
				string folder = ((Library)server.Libraries[libref]).Path;
				string fileName = m_Decoder.Name + DataFileExtension;
				if (Directory.Exists(folder))
				{
					foreach (string file in Directory.GetFiles(folder, "*" + DataFileExtension))
					{
						if (string.Equals(Path.GetFileName(file), fileName, StringComparison.OrdinalIgnoreCase))
						{
							return file;
						}
					}
				}
				return Path.Combine(folder, fileName);
			}
		}

		/// <summary>
		/// Reads the data: one column per name of the first line, one row per following line.
		/// </summary>
		/// <param name="maxRows">the most rows to read; a negative number reads them all</param>
		/// <exception cref="MemberNotFoundException">The data file is not there.</exception>
		public DataTable GetData(int maxRows)
		{
			string path = FilePath;
			if (!System.IO.File.Exists(path))
			{
				throw new MemberNotFoundException(string.Format("The data set {0} was not found.", m_Decoder.DisplayName));
			}

			DataTable table = new DataTable(TableName);
			using (StreamReader reader = new StreamReader(path, Encoding.UTF8, true))
			{
				List<string> names = ReadRecord(reader, ',');
				if (names == null)
				{
					return table;
				}
				foreach (string name in names)
				{
					string column = name.Trim();
					int suffix = 1;
					while (column.Length == 0 || table.Columns.Contains(column))
					{
						column = string.Format("{0}_{1}", name.Trim().Length == 0 ? "VAR" : name.Trim(), suffix++);
					}
					table.Columns.Add(column, typeof(string));
				}
				List<string> values;
				while ((maxRows < 0 || table.Rows.Count < maxRows) && (values = ReadRecord(reader, ',')) != null)
				{
					if (values.Count == 1 && values[0].Length == 0)
					{
						continue;
					}
					if (values.Count > table.Columns.Count)
					{
						throw new DataModelException(string.Format("Line {0} of {1} has more values than there are columns.", table.Rows.Count + 2, path));
					}
					DataRow row = table.NewRow();
					for (int i = 0; i < values.Count; i++)
					{
						row[i] = values[i];
					}
					table.Rows.Add(row);
				}
			}
			return table;
		}

		/// <summary>
		/// Writes the data to a file: comma separated for .csv, separated by spaces or tabs
		/// (see <see cref="UseSpaceDelimiterOnTxtFileSaves"/>) for .txt.
		/// </summary>
		/// <exception cref="DataModelException">The target format is not one of these.</exception>
		/// <exception cref="DataExportWarningException">The target file cannot be written (it is in use).</exception>
		public void Export(string targetPath)
		{
			string extension = Path.GetExtension(targetPath).ToLowerInvariant();
			char delimiter;
			if (extension == DataFileExtension)
			{
				delimiter = ',';
			}
			else if (extension == ".txt")
			{
				delimiter = UseSpaceDelimiterOnTxtFileSaves ? ' ' : '\t';
			}
			else
			{
				throw new DataModelException(string.Format("Data cannot be saved as {0} files.", extension));
			}

			DataTable data = GetData(-1);
			StringBuilder text = new StringBuilder();
			List<string> values = new List<string>();
			foreach (DataColumn column in data.Columns)
			{
				values.Add(column.ColumnName);
			}
			AppendRecord(text, values, delimiter);
			foreach (DataRow row in data.Rows)
			{
				values.Clear();
				foreach (object value in row.ItemArray)
				{
					values.Add(Convert.ToString(value));
				}
				AppendRecord(text, values, delimiter);
			}

			try
			{
				using (FileStream stream = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.None))
				using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
				{
					writer.Write(text.ToString());
				}
			}
			catch (IOException ex)
			{
				_logger.Warn("Export to " + targetPath + " failed", ex);
				throw new DataExportWarningException(string.Format("{0} could not be written; it may be in use by another program. {1}", targetPath, ex.Message), ex);
			}
		}

		/// <summary>
		/// Writes the table (the data set's rows as a data view edited them) over the data set's file.
		/// </summary>
		public void SaveData(DataTable data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			StringBuilder text = new StringBuilder();
			List<string> values = new List<string>();
			foreach (DataColumn column in data.Columns)
			{
				values.Add(column.ColumnName);
			}
			AppendRecord(text, values, ',');
			foreach (DataRow row in data.Rows)
			{
				if (row.RowState != DataRowState.Deleted)
				{
					values.Clear();
					foreach (object value in row.ItemArray)
					{
						values.Add(Convert.ToString(value));
					}
					AppendRecord(text, values, ',');
				}
			}
			System.IO.File.WriteAllText(FilePath, text.ToString(), new UTF8Encoding(false));
		}

		/// <summary>
		/// Makes the data readable as a library member of the server session: reuses a libref
		/// assigned to the data's folder, else assigns a new one (EGLIB1, EGLIB2, ...).
		/// </summary>
		/// <param name="workspace">the server session</param>
		/// <param name="libref">the libref of the data's folder</param>
		/// <param name="dataset">the member name of the data</param>
		/// <exception cref="DataModelException">The data is not a data (.csv) file.</exception>
		public void AssignUniqueLibref(GARRETRAInterop.Workspace workspace, out string libref, out string dataset)
		{
			if (workspace == null)
			{
				throw new ArgumentNullException("workspace");
			}
			string path = FilePath;
			if (!string.Equals(Path.GetExtension(path), DataFileExtension, StringComparison.OrdinalIgnoreCase))
			{
				throw new DataModelException(string.Format("{0} is not a data ({1}) file.", path, DataFileExtension));
			}
			string folder = Path.GetFullPath(Path.GetDirectoryName(path)).TrimEnd(Path.DirectorySeparatorChar);
			dataset = Path.GetFileNameWithoutExtension(path);

			HashSet<string> used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (string assigned in workspace.Librefs)
			{
				string assignedPath = workspace.GetLibraryPath(assigned);
				if (assignedPath != null && string.Equals(Path.GetFullPath(assignedPath).TrimEnd(Path.DirectorySeparatorChar), folder, StringComparison.Ordinal))
				{
					libref = assigned;
					return;
				}
				used.Add(assigned);
			}
			int number = 1;
			while (used.Contains("EGLIB" + number))
			{
				number++;
			}
			libref = "EGLIB" + number;
			workspace.AssignLibrary(libref, folder);
		}

		/// <summary>
		/// The name made a valid table name: other characters become underscores, a leading
		/// digit gets an underscore before it, and it is cut to 32 characters.
		/// </summary>
		internal static string MakeValidName(string name)
		{
			StringBuilder valid = new StringBuilder();
			foreach (char c in name ?? string.Empty)
			{
				valid.Append((c < 128 && char.IsLetterOrDigit(c)) || c == '_' ? c : '_');
			}
			if (valid.Length == 0 || char.IsDigit(valid[0]))
			{
				valid.Insert(0, '_');
			}
			return valid.Length > MaxNameLength ? valid.ToString(0, MaxNameLength) : valid.ToString();
		}

		private static bool IsLibraryMember(DNADecoder dec)
		{
			return dec.Type == DNADecoder.eTypes.GARRETRA_DA_SASDAT
				|| dec.Type == DNADecoder.eTypes.GARRETRA_DA_VIEWITEM
				|| dec.Type == DNADecoder.eTypes.GARRETRA_DS_TDATA;
		}

		private static string LocalPathOf(DNADecoder dec)
		{
			switch (dec.Type)
			{
				case DNADecoder.eTypes.FILE_PC:
					string fullName = dec.GetProperty(DNADecoder.eProperties.FULLNAME_PC);
					return fullName.Length > 0 ? fullName : (Path.IsPathRooted(dec.Name) ? dec.Name : null);
				case DNADecoder.eTypes.GARRETRA_DF_FILE:
					string path = dec.GetProperty(DNADecoder.eProperties.PATH);
					return path.Length > 0 ? path : null;
				default:
					return null;
			}
		}

		/// <summary>
		/// Reads one record: values separated by the delimiter, double quotes around values
		/// that hold delimiters, quotes ("") or line breaks. Null at the end of the text.
		/// </summary>
		internal static List<string> ReadRecord(TextReader reader, char delimiter)
		{
			if (reader.Peek() < 0)
			{
				return null;
			}
			List<string> values = new List<string>();
			StringBuilder value = new StringBuilder();
			bool quoted = false;
			int c;
			while ((c = reader.Read()) >= 0)
			{
				char ch = (char)c;
				if (quoted)
				{
					if (ch != '"')
					{
						value.Append(ch);
					}
					else if (reader.Peek() == '"')
					{
						value.Append((char)reader.Read());
					}
					else
					{
						quoted = false;
					}
				}
				else if (ch == '"')
				{
					quoted = true;
				}
				else if (ch == delimiter)
				{
					values.Add(value.ToString());
					value.Length = 0;
				}
				else if (ch == '\r' || ch == '\n')
				{
					if (ch == '\r' && reader.Peek() == '\n')
					{
						reader.Read();
					}
					break;
				}
				else
				{
					value.Append(ch);
				}
			}
			values.Add(value.ToString());
			return values;
		}

		private static void AppendRecord(StringBuilder text, List<string> values, char delimiter)
		{
			for (int i = 0; i < values.Count; i++)
			{
				if (i > 0)
				{
					text.Append(delimiter);
				}
				string value = values[i];
				if (value.IndexOf(delimiter) >= 0 || value.IndexOfAny(new char[] { '"', '\r', '\n' }) >= 0)
				{
					value = "\"" + value.Replace("\"", "\"\"") + "\"";
				}
				text.Append(value);
			}
			text.AppendLine();
		}
	}
}
