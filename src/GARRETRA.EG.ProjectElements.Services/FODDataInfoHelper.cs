using System;
using System.Collections.Generic;
using System.IO;
using GARRETRA.Shared;
using GARRETRA.Shared.FileSelectionDialogs;

namespace GARRETRA.EG.ProjectElements.Services
{
	/// <summary>
	/// Answers the open dialog's questions about the columns of data items, keeping the answers while the
	/// dialog is open.
	/// </summary>
	public static class FODDataInfoHelper
	{
		private static readonly Dictionary<string, List<string>> s_Cache = new Dictionary<string, List<string>>();
		private static readonly object s_Lock = new object();

		/// <summary>
		/// Handles ColumnInformation: the columns of the data item are the names on the first line of
		/// its data file (comma separated).
		/// </summary>
		public static void GetColumnInformationFromFODCache(object sender, ColumnInformationEventArgs e)
		{
			if (e == null || e.Decoder == null)
			{
				return;
			}
			string key = e.Decoder.ToString();
			List<string> columns;
			lock (s_Lock)
			{
				if (!s_Cache.TryGetValue(key, out columns))
				{
					columns = ReadColumns(e.Decoder);
					s_Cache[key] = columns;
				}
			}
			e.Columns.AddRange(columns);
		}

		/// <summary>Forgets the columns read so far.</summary>
		public static void ClearFODCache()
		{
			lock (s_Lock)
			{
				s_Cache.Clear();
			}
		}

		private static List<string> ReadColumns(DNADecoder decoder)
		{
			List<string> columns = new List<string>();
			string path = DecoderFactory.GetLocalPath(decoder);
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				return columns;
			}
			using (StreamReader reader = new StreamReader(path))
			{
				string header = reader.ReadLine();
				if (header != null)
				{
					foreach (string column in header.Split(','))
					{
						string name = column.Trim().Trim('"');
						if (name.Length > 0)
						{
							columns.Add(name);
						}
					}
				}
			}
			return columns;
		}
	}
}
