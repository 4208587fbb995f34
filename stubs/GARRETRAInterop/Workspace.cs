// Stand-in for the analytics server's workspace session (the maker's GARRETRAInterop connection library).
// The analytics server is a host program and is not rebuilt. This in-process stand-in keeps the session's
// library assignments (WORK is a temporary folder made for the session) and answers a submitted program
// with a log computed from it: each submitted line numbered and echoed, a NOTE line after each step.
// It makes no results, no data and no answers of its own; it reports no licence text and no site number.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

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

		private readonly object m_Lock = new object();
		private readonly Dictionary<string, string> m_Librefs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly string m_WorkFolder;
		private int m_LineNumber;

		/// <summary>
		/// Starts a session: the WORK library is a new folder under <paramref name="tempRoot"/>.
		/// </summary>
		public Workspace(string tempRoot)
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
			StringBuilder log = new StringBuilder();
			lock (m_Lock)
			{
				string step = null;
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
						EndStep(log, step, stepFirst);
						step = null;
					}
					m_LineNumber++;
					log.AppendFormat("{0,-10} {1}", m_LineNumber, line).AppendLine();
					if (start.Success)
					{
						step = start.Groups[2].Success ? "PROCEDURE " + start.Groups[2].Value.ToUpperInvariant() : "DATA";
						stepFirst = m_LineNumber;
					}
					else if (step == null)
					{
						Libname(log, line);
					}
					if (step != null && s_StepEnd.IsMatch(line))
					{
						EndStep(log, step, stepFirst);
						step = null;
					}
				}
				if (step != null)
				{
					EndStep(log, step, stepFirst);
				}
			}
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

		private void EndStep(StringBuilder log, string step, int first)
		{
			log.AppendLine();
			log.AppendFormat("NOTE: {0} step ended (lines {1}-{2}).", step, first, m_LineNumber).AppendLine();
			log.AppendLine();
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
