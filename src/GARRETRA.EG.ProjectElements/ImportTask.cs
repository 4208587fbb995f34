using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using GARRETRA.EG.ProjectElements.Forms;
using Broker = GARRETRA.EG.SDS.Model.Broker;
using Library = GARRETRA.EG.SDS.Model.Library;
using SdsServer = GARRETRA.EG.SDS.Model.Server;
using GARRETRA.Shared;
using GARRETRA.Shared.AddIns;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// Imports a delimited text file of this computer into a data set: the file is read with its delimiter
	/// and written as &lt;member&gt;.csv into a library folder of the task's server; the new data set is the task's output.
	/// </summary>
	public class ImportTask : SourceElementTask
	{
		private static readonly Regex s_MemberName = new Regex("^[A-Za-z_][A-Za-z0-9_]{0,31}$");
		private static readonly char[] s_Delimiters = { ',', '\t', ';', '|' };
		private static readonly string[] s_DelimiterNames = { "Comma", "Tab", "Semicolon", "Vertical bar" };

		private char m_Delimiter = ',';
		private bool m_GetNames = true;
		private string m_OutputLibrary = Data.WorkLibrary;
		private string m_OutputMember = string.Empty;

		/// <summary>Creates the task (used when reading a project file).</summary>
		protected ImportTask()
		{
		}

		/// <summary>Creates the import of the file element <paramref name="source"/> (an external file or a shortcut to one).</summary>
		public ImportTask(Element source, string container, ProjectCollection project)
			: base(source, project == null ? "Import Data" : project.GetUniqueName("Import Data (" + source.Label + ")"), container)
		{
			string path = SourcePath;
			m_OutputMember = MemberFromFileName(path ?? source.Label);
			if (path != null && File.Exists(path))
			{
				using (StreamReader reader = new StreamReader(path))
				{
					m_Delimiter = GuessDelimiter(reader.ReadLine());
				}
			}
		}

		/// <summary>A task whose code is generated from its settings.</summary>
		public override TaskType TypeOfTask
		{
			get { return TaskType.GENERATEDCODING; }
		}

		/// <summary>The import image.</summary>
		protected override Images.IMAGEID IconID
		{
			get { return Images.IMAGEID.GARRETRA_16X16_IMPORT; }
		}

		/// <summary>The local path of the file to import, or null.</summary>
		public string SourcePath
		{
			get
			{
				IFileElement file = RealSource as IFileElement;
				return file == null ? null : file.LocalFilePath;
			}
		}

		/// <summary>The character between the fields of a line.</summary>
		public char Delimiter
		{
			get { return m_Delimiter; }
			set { m_Delimiter = value; }
		}

		/// <summary>True when the first line holds the column names.</summary>
		public bool GetNames
		{
			get { return m_GetNames; }
			set { m_GetNames = value; }
		}

		/// <summary>The libref of the library the data set is written to.</summary>
		public string OutputLibrary
		{
			get { return m_OutputLibrary; }
			set { m_OutputLibrary = (value ?? string.Empty).ToUpperInvariant(); }
		}

		/// <summary>The name of the data set written.</summary>
		public string OutputMember
		{
			get { return m_OutputMember; }
			set { m_OutputMember = value ?? string.Empty; }
		}

		/// <summary>The code that records the import in the server's log.</summary>
		public override string SubmitString
		{
			get
			{
				StringBuilder code = new StringBuilder();
				code.AppendFormat("PROC IMPORT DATAFILE={0} OUT={1}.{2} DBMS=DLM REPLACE;", Quote(SourcePath), m_OutputLibrary, m_OutputMember).AppendLine();
				code.AppendFormat("\tDELIMITER='{0:X2}'x;", (int)m_Delimiter).AppendLine();
				code.AppendFormat("\tGETNAMES={0};", m_GetNames ? "YES" : "NO").AppendLine();
				code.AppendLine("RUN;");
				return code.ToString();
			}
		}

		/// <summary>Shows the settings; Run or Save keep them (Run also asks to run the task now), Cancel leaves them as they were.</summary>
		public ShowResult Show(IWin32Window owner)
		{
			LinkSource();
			using (TaskDialog dialog = new TaskDialog(this, "Import Data", 460, 220))
			{
				DialogLayout.AddRow(dialog.Grid, "File:", new Label { Text = SourcePath ?? string.Empty, AutoSize = true }, false);
				ComboBox delimiter = DialogLayout.AddRow(dialog.Grid, "&Delimiter:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, false);
				delimiter.Items.AddRange(s_DelimiterNames);
				delimiter.SelectedIndex = Math.Max(0, Array.IndexOf(s_Delimiters, m_Delimiter));
				CheckBox names = DialogLayout.AddRow(dialog.Grid, null, new CheckBox { Text = "The first line holds the column &names", AutoSize = true, Checked = m_GetNames }, false);
				ComboBox library = DialogLayout.AddRow(dialog.Grid, "&Library:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, false);
				SdsServer server = new Broker().Root.Servers[Server] as SdsServer;
				if (server != null)
				{
					try
					{
						// The libraries of a session (WORK among them): connected first; else the assigned ones.
						server.GARRETRAWorkspace();
					}
					catch (GARRETRA.EG.SDS.SDSException)
					{
					}
					foreach (Library lib in server.Libraries)
					{
						library.Items.Add(lib.Name);
					}
				}
				library.SelectedItem = m_OutputLibrary;
				TextBox member = DialogLayout.AddRow(dialog.Grid, "Data set &name:", new TextBox { Text = m_OutputMember }, false);
				dialog.ApplySettings = delegate
				{
					if (library.SelectedItem == null || !s_MemberName.IsMatch(member.Text.Trim()))
					{
						return "Choose a library and enter a data set name (letters, digits and underscores, at most 32, not starting with a digit).";
					}
					m_Delimiter = s_Delimiters[delimiter.SelectedIndex];
					m_GetNames = names.Checked;
					OutputLibrary = (string)library.SelectedItem;
					m_OutputMember = member.Text.Trim();
					return null;
				};
				return dialog.ShowTask(owner);
			}
		}

		/// <summary>Imports the file: writes the data set into the library's folder and makes it the task's output data.</summary>
		/// <exception cref="FileNotFoundException">The file is gone.</exception>
		/// <exception cref="InvalidOperationException">The library is not defined on the task's server.</exception>
		protected internal override void PrepareRun()
		{
			RequireSource();
			string path = SourcePath;
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				throw new FileNotFoundException(string.Format("The file to import '{0}' was not found.", path), path);
			}
			Library library = FindLibrary(Server, m_OutputLibrary);
			if (library == null)
			{
				throw new InvalidOperationException(string.Format("The library {0} is not defined on the server {1}.", m_OutputLibrary, Server));
			}
			string target = Path.Combine(library.Path, m_OutputMember + Library.DataSetExtension);
			Directory.CreateDirectory(library.Path);
			File.WriteAllLines(target, ToCsv(File.ReadAllLines(path), m_Delimiter, m_GetNames), Encoding.UTF8);
			SetOutputData(target);
		}

		/// <summary>Makes the data set at <paramref name="file"/> the only output data of the task.</summary>
		private void SetOutputData(string file)
		{
			if (Project == null)
			{
				return;
			}
			foreach (string id in OutputDataList)
			{
				ShortCutToData existing = Project.GetElement(id) as ShortCutToData;
				if (existing == null)
				{
					continue;
				}
				if (string.Equals(existing.Library, m_OutputLibrary, StringComparison.OrdinalIgnoreCase)
					&& string.Equals(existing.Member, m_OutputMember, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}
				Project.DeleteItemNoPrompt(existing);
			}
			DNADecoder decoder = new DNADecoder(DNADecoder.eTypes.GARRETRA_DA_SASDAT, m_OutputMember, 1);
			decoder.SetProperty(DNADecoder.eProperties.server, Server);
			decoder.SetProperty(DNADecoder.eProperties.library, m_OutputLibrary);
			decoder.SetProperty(DNADecoder.eProperties.PATH, file);
			Data data = new Data(decoder);
			data.ParentID = ID;
			data.Container = Container;
			Project.AddElement(data);
			Project.AddElement(new ShortCutToData(data, Container, ShortCutDataLeafType.Output, this));
		}

		/// <summary>The library of the named server with that libref, or null.</summary>
		internal static Library FindLibrary(string serverName, string libref)
		{
			SdsServer server = new Broker().Root.Servers[serverName] as SdsServer;
			return server == null ? null : server.Libraries[libref] as Library;
		}

		/// <summary>
		/// Turns delimited lines into comma separated lines with a header of column names (VAR1, VAR2, ... when
		/// the file has none); fields holding commas or quotes are quoted; short lines are padded to the header.
		/// </summary>
		internal static List<string> ToCsv(IEnumerable<string> lines, char delimiter, bool getNames)
		{
			List<string[]> rows = new List<string[]>();
			int width = 0;
			foreach (string line in lines)
			{
				if (line.Trim().Length == 0)
				{
					continue;
				}
				string[] fields = SplitLine(line, delimiter);
				width = Math.Max(width, fields.Length);
				rows.Add(fields);
			}
			if (!getNames || rows.Count == 0)
			{
				string[] header = new string[width];
				for (int i = 0; i < width; i++)
				{
					header[i] = "VAR" + (i + 1).ToString(CultureInfo.InvariantCulture);
				}
				rows.Insert(0, header);
			}
			List<string> csv = new List<string>(rows.Count);
			foreach (string[] row in rows)
			{
				string[] fields = new string[width];
				for (int i = 0; i < width; i++)
				{
					string field = i < row.Length ? row[i] : string.Empty;
					fields[i] = field.IndexOfAny(new[] { ',', '"', '\n' }) >= 0 ? "\"" + field.Replace("\"", "\"\"") + "\"" : field;
				}
				csv.Add(string.Join(",", fields));
			}
			return csv;
		}

		/// <summary>Splits a line at the delimiter; a field in double quotes may hold the delimiter ("" stands for a quote).</summary>
		internal static string[] SplitLine(string line, char delimiter)
		{
			List<string> fields = new List<string>();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"')
				{
					field.Append('"');
					i++;
				}
				else if (c == '"')
				{
					quoted = !quoted;
				}
				else if (c == delimiter && !quoted)
				{
					fields.Add(field.ToString().Trim());
					field.Length = 0;
				}
				else
				{
					field.Append(c);
				}
			}
			fields.Add(field.ToString().Trim());
			return fields.ToArray();
		}

		/// <summary>The delimiter that occurs most in the line (comma when none does).</summary>
		internal static char GuessDelimiter(string line)
		{
			char best = ',';
			int bestCount = 0;
			foreach (char candidate in s_Delimiters)
			{
				int count = (line ?? string.Empty).Split(candidate).Length - 1;
				if (count > bestCount)
				{
					best = candidate;
					bestCount = count;
				}
			}
			return best;
		}

		/// <summary>A data set name made of the file name: other characters become underscores, at most 32 characters.</summary>
		internal static string MemberFromFileName(string path)
		{
			string name = Regex.Replace(Path.GetFileNameWithoutExtension(path) ?? string.Empty, "[^A-Za-z0-9_]", "_");
			if (name.Length == 0 || char.IsDigit(name[0]))
			{
				name = "_" + name;
			}
			return name.Length > 32 ? name.Substring(0, 32) : name;
		}

		/// <summary>Writes the import settings.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			writer.WriteElementString("Delimiter", ((int)m_Delimiter).ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("GetNames", m_GetNames ? "true" : "false");
			writer.WriteElementString("OutputLibrary", m_OutputLibrary);
			writer.WriteElementString("OutputMember", m_OutputMember);
		}

		/// <summary>Reads what WriteXml wrote.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			m_Delimiter = (char)int.Parse(ReadChildText(node, "Delimiter", "44"), CultureInfo.InvariantCulture);
			m_GetNames = ReadChildText(node, "GetNames", "true") == "true";
			m_OutputLibrary = ReadChildText(node, "OutputLibrary", Data.WorkLibrary);
			m_OutputMember = ReadChildText(node, "OutputMember", string.Empty);
		}
	}
}
