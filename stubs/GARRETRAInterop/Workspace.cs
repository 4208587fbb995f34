// Stand-in for the analytics server's workspace session (the maker's GARRETRAInterop connection library).
// The analytics server is a host program and is not rebuilt. This in-process stand-in keeps the session's
// library assignments (WORK is a temporary folder made for the session) and answers a submitted program
// with a log computed from it: each submitted line numbered and echoed, a NOTE line after each step. A PROC PRINT
// step of a data set it can read (the library's <member>.csv) writes an HTML listing of its rows into WORK, handed
// back with the log as the job's output (linked to the style sheet an ODS HTML STYLESHEET= statement named);
// a member it cannot find gives an ERROR line, as a server does.
// It makes no other results, no data and no answers of its own; it reports no licence text and no site number.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using GARRETRA.EG.DataAccess.DataModel;

namespace GARRETRAInterop
{
	/// <summary>
	/// One session on an analytics server: its librefs and the log of the programs submitted to it.
	/// </summary>
	public class Workspace
	{
		private static readonly Regex s_StepStart = new Regex(@"^\s*(data|proc\s+(\w+))\b", RegexOptions.IgnoreCase);
		private static readonly Regex s_StepEnd = new Regex(@"\b(run|quit)\s*;\s*$", RegexOptions.IgnoreCase);
		private static readonly Regex s_Libname = new Regex(@"^\s*libname\s+(\w{1,8})\s+(?:\w+\s+)?[""']([^""']+)[""']\s*;", RegexOptions.IgnoreCase);
		private static readonly Regex s_DataOption = new Regex(@"\bdata\s*=\s*(\w+)(?:\.(\w+))?", RegexOptions.IgnoreCase);
		private static readonly Regex s_OdsStyleSheet = new Regex(@"^\s*ods\s+html\b.*\bstylesheet\s*=\s*\(\s*url\s*=\s*""([^""]*)""", RegexOptions.IgnoreCase);

		private readonly object m_Lock = new object();
		private readonly Dictionary<string, string> m_Librefs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly string m_WorkFolder;
		private int m_LineNumber;
		private int m_OutputNumber;
		private string m_StyleSheet;

		/// <summary>
		/// Starts a session for the login <paramref name="user"/> and <paramref name="password"/> (the stand-in
		/// accepts any): the WORK library is a new folder under <paramref name="tempRoot"/>.
		/// </summary>
		public Workspace(string tempRoot, string user, string password)
		{
			m_WorkFolder = Path.Combine(tempRoot, "GARRETRA_WORK_" + Guid.NewGuid().ToString("N").Substring(0, 12));
			Directory.CreateDirectory(m_WorkFolder);
			m_Librefs["WORK"] = m_WorkFolder;
		}

		/// <summary>
		/// The librefs assigned in this session, upper case.
		/// </summary>
		public string[] Librefs
		{
			get
			{
				lock (m_Lock)
				{
					List<string> names = new List<string>(m_Librefs.Keys);
					names.Sort(StringComparer.Ordinal);
					return names.ToArray();
				}
			}
		}

		/// <summary>
		/// The folder of an assigned library, or null when the libref is not assigned.
		/// </summary>
		public string GetLibraryPath(string libref)
		{
			lock (m_Lock)
			{
				string path;
				return libref != null && m_Librefs.TryGetValue(libref, out path) ? path : null;
			}
		}

		/// <summary>
		/// Assigns a libref to a folder (the folder must exist).
		/// </summary>
		public void AssignLibrary(string libref, string folder)
		{
			if (string.IsNullOrEmpty(libref) || libref.Length > 8)
			{
				throw new ArgumentException("A libref is a name of 1 to 8 characters.", "libref");
			}
			if (!Directory.Exists(folder))
			{
				throw new DirectoryNotFoundException(string.Format("Library {0} does not exist: {1}", libref.ToUpperInvariant(), folder));
			}
			lock (m_Lock)
			{
				m_Librefs[libref.ToUpperInvariant()] = Path.GetFullPath(folder);
			}
		}

		/// <summary>
		/// Runs a program: returns its log, each line numbered and echoed, a NOTE after each step.
		/// LIBNAME statements assign their libraries. Thread-safe: submissions run one at a time.
		/// </summary>
		public string Submit(string code)
		{
			string[] outputFiles;
			return Submit(code, out outputFiles);
		}

		/// <summary>
		/// Runs a program as <see cref="Submit(string)"/> does; <paramref name="outputFiles"/> are the files it
		/// wrote as its output (an HTML listing for each PROC PRINT step that printed a data set).
		/// </summary>
		public string Submit(string code, out string[] outputFiles)
		{
			StringBuilder log = new StringBuilder();
			List<string> outputs = new List<string>();
			lock (m_Lock)
			{
				string step = null;
				StringBuilder stepCode = new StringBuilder();
				int stepFirst = 0;
				string[] lines = (code ?? string.Empty).Replace("\r\n", "\n").Split('\n');
				int count = lines.Length;
				if (count > 0 && lines[count - 1].Length == 0)
				{
					count--;
				}
				for (int i = 0; i < count; i++)
				{
					string line = lines[i];
					Match start = s_StepStart.Match(line);
					if (start.Success && step != null)
					{
						EndStep(log, step, stepFirst, stepCode.ToString(), outputs);
						step = null;
					}
					m_LineNumber++;
					log.AppendFormat("{0,-10} {1}", m_LineNumber, line).AppendLine();
					if (start.Success)
					{
						step = start.Groups[2].Success ? "PROCEDURE " + start.Groups[2].Value.ToUpperInvariant() : "DATA";
						stepFirst = m_LineNumber;
						stepCode.Clear();
					}
					else if (step == null)
					{
						Libname(log, line);
						Match styleSheet = s_OdsStyleSheet.Match(line);
						m_StyleSheet = styleSheet.Success ? styleSheet.Groups[1].Value : m_StyleSheet;
					}
					stepCode.AppendLine(line);
					if (step != null && s_StepEnd.IsMatch(line))
					{
						EndStep(log, step, stepFirst, stepCode.ToString(), outputs);
						step = null;
					}
				}
				if (step != null)
				{
					EndStep(log, step, stepFirst, stepCode.ToString(), outputs);
				}
			}
			outputFiles = outputs.ToArray();
			return log.ToString();
		}

		/// <summary>
		/// Ends the session: the WORK folder and its contents are deleted (when no file of it is in use).
		/// </summary>
		public void Close()
		{
			lock (m_Lock)
			{
				m_Librefs.Clear();
				try
				{
					if (Directory.Exists(m_WorkFolder))
					{
						Directory.Delete(m_WorkFolder, true);
					}
				}
				catch (IOException)
				{
					// A file of WORK still in use: the folder stays, as a server leaves it.
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
		}

		/// <summary>
		/// Whether <paramref name="host"/> names this machine: the stand-in servers answer there only.
		/// </summary>
		public static bool IsThisMachine(string host)
		{
			if (string.IsNullOrEmpty(host))
			{
				return false;
			}
			if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) ||
				string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
				string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			IPAddress address;
			return IPAddress.TryParse(host, out address) && IPAddress.IsLoopback(address);
		}

		private void EndStep(StringBuilder log, string step, int first, string stepCode, List<string> outputs)
		{
			if (step == "PROCEDURE PRINT")
			{
				Print(log, stepCode, outputs);
			}
			log.AppendLine();
			log.AppendFormat("NOTE: {0} step ended (lines {1}-{2}).", step, first, m_LineNumber).AppendLine();
			log.AppendLine();
		}

		/// <summary>
		/// Writes the HTML listing of the data set of a PROC PRINT step into WORK and adds it to the outputs: an
		/// Obs column, then the columns named by the first line of the member's .csv file, a row per following line.
		/// </summary>
		private void Print(StringBuilder log, string stepCode, List<string> outputs)
		{
			Match data = s_DataOption.Match(stepCode);
			if (!data.Success)
			{
				// No DATA step makes a data set here, so there is no last one to print.
				log.AppendLine("ERROR: The PRINT step names no data set to print.");
				return;
			}
			string libref = data.Groups[2].Success ? data.Groups[1].Value : "WORK";
			string member = data.Groups[2].Success ? data.Groups[2].Value : data.Groups[1].Value;
			string name = (libref + "." + member).ToUpperInvariant();
			string folder;
			string file = !m_Librefs.TryGetValue(libref, out folder) || !Directory.Exists(folder) ? null
				: Array.Find(Directory.GetFiles(folder, "*.csv"), f => string.Equals(Path.GetFileNameWithoutExtension(f), member, StringComparison.OrdinalIgnoreCase));
			if (file == null)
			{
				log.AppendFormat("ERROR: The data set {0} is not found.", name).AppendLine();
				return;
			}
			StringBuilder html = new StringBuilder();
			html.AppendFormat("<html><head><title>The PRINT Procedure</title>{1}</head><body><table border=\"1\"><caption>Data Set {0}</caption>", name,
				m_StyleSheet == null ? string.Empty : "<link rel=\"stylesheet\" href=\"" + WebUtility.HtmlEncode(m_StyleSheet) + "\">").AppendLine();
			int rows = -1;
			using (StreamReader reader = new StreamReader(file, Encoding.UTF8, true))
			{
				// The member's records, read as the program's data model reads a library member.
				List<string> values;
				while ((values = DataSourceManager.ReadRecord(reader, ',')) != null)
				{
					if (rows >= 0 && values.Count == 1 && values[0].Trim().Length == 0)
					{
						continue;
					}
					string cell = ++rows == 0 ? "th" : "td";
					html.AppendFormat("<tr><{0}>{1}</{0}>", cell, rows == 0 ? "Obs" : rows.ToString());
					foreach (string value in values)
					{
						html.AppendFormat("<{0}>{1}</{0}>", cell, WebUtility.HtmlEncode(value));
					}
					html.AppendLine("</tr>");
				}
			}
			html.AppendLine("</table></body></html>");
			string output = Path.Combine(m_WorkFolder, "print" + ++m_OutputNumber + ".htm");
			File.WriteAllText(output, html.ToString());
			outputs.Add(output);
			log.AppendFormat("NOTE: {0} rows of the data set {1} printed.", Math.Max(rows, 0), name).AppendLine();
		}

		private void Libname(StringBuilder log, string line)
		{
			Match m = s_Libname.Match(line);
			if (!m.Success)
			{
				return;
			}
			string libref = m.Groups[1].Value.ToUpperInvariant();
			string folder = m.Groups[2].Value;
			if (Directory.Exists(folder))
			{
				m_Librefs[libref] = Path.GetFullPath(folder);
				log.AppendFormat("NOTE: Libref {0} was successfully assigned as follows: Physical Name: {1}", libref, m_Librefs[libref]).AppendLine();
			}
			else
			{
				log.AppendFormat("NOTE: Library {0} does not exist.", libref).AppendLine();
			}
		}
	}
}
