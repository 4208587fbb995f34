// Stand-in for the maker's import task (GARRETRA.Tasks.ImportData): imports a local text data file into the WORK library
// of the default server (a data set there is a comma-separated file, see GARRETRA.EG.SDS.Model.Library).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using GARRETRA.EG.SDS.Model;
using GARRETRA.Shared;
using File = System.IO.File;

namespace GARRETRA.Tasks.ImportData
{
	/// <summary>
	/// The import task: a local comma-, tab- or semicolon-delimited text file (first line = column names) becomes
	/// a data set of the default server's WORK library.
	/// </summary>
	public static class ImportDataModel
	{
		/// <summary>
		/// Imports the local file after the user confirms; returns the new data set's descriptor, or null when the user
		/// cancels or the file cannot be imported (the user is told why).
		/// </summary>
		public static DNADecoder RunImportTask(DNADecoder source, IWin32Window owner)
		{
			string file = source.GetProperty(DNADecoder.eProperties.FULLNAME_PC);
			string ext = Path.GetExtension(file).ToLowerInvariant();
			Server server = new Broker().Root.Servers[Server.DefaultServerName] as Server;
			Library work = server == null ? null : server.Libraries["WORK"] as Library;
			string problem = !File.Exists(file) ? "The file " + file + " does not exist."
				: Array.IndexOf(new string[] { ".csv", ".txt", ".tab", ".tsv", ".dat" }, ext) < 0 ? "Only delimited text files can be imported."
				: work == null ? "The default server has no WORK library." : null;
			if (problem != null)
			{
				MessageBox.Show(owner, problem, "Import Data", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return null;
			}
			string member = UtilityFunctions.GetValidGARRETRAName(Path.GetFileNameWithoutExtension(file), 32).ToUpperInvariant();
			string message = string.Format("Import {0} into {1}.WORK.{2}?", Path.GetFileName(file), server.Name, member);
			if (MessageBox.Show(owner, message, "Import Data", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
			{
				return null;
			}
			string target = Path.Combine(work.Path, member + Library.DataSetExtension);
			string[] lines = File.ReadAllLines(file);
			char delimiter = lines.Length == 0 ? ',' : Array.Find(new char[] { '\t', ';', ',' }, c => lines[0].IndexOf(c) >= 0);
			List<string> output = new List<string>();
			foreach (string line in lines)
			{
				if (line.Trim().Length > 0)
				{
					output.Add(delimiter == ',' || delimiter == '\0' ? line : ToCsv(line.Split(delimiter)));
				}
			}
			Directory.CreateDirectory(work.Path);
			File.WriteAllLines(target, output.ToArray(), Encoding.UTF8);
			DNADecoder result = new DNADecoder(DNADecoder.eTypes.GARRETRA_DA_SASDAT, member, 1);
			result.SetProperty(DNADecoder.eProperties.server, server.Name);
			result.SetProperty(DNADecoder.eProperties.library, work.Name);
			result.SetProperty(DNADecoder.eProperties.PATH, target);
			return result;
		}

		private static string ToCsv(string[] fields)
		{
			for (int i = 0; i < fields.Length; i++)
			{
				if (fields[i].IndexOfAny(new char[] { ',', '"' }) >= 0)
				{
					fields[i] = "\"" + fields[i].Replace("\"", "\"\"") + "\"";
				}
			}
			return string.Join(",", fields);
		}
	}
}
