// Stand-in for the maker's GARRETRA.Report.Viewer library: what a report file (.srx) holds, read from the file.
using System;
using System.IO;
using System.Xml;

namespace GARRETRA.Report.Viewer
{
	/// <summary>
	/// Questions about report files. A report file is XML; its <c>Query</c> elements read live data, and its
	/// <c>Document</c> elements embed other documents.
	/// </summary>
	public static class GARRETRAReportView
	{
		/// <summary>
		/// Reads the report: <paramref name="isStatic"/> when it holds its results only (no Query element; a file that is
		/// not XML holds a stored result), <paramref name="isHybrid"/> when it also embeds other documents.
		/// </summary>
		/// <exception cref="FileNotFoundException">The file is not there.</exception>
		public static void GetContentType(string reportFile, ref bool isStatic, ref bool isHybrid)
		{
			bool hasQuery = false, hasDocument = false;
			try
			{
				using (XmlReader reader = XmlReader.Create(reportFile))
				{
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							hasQuery |= reader.LocalName == "Query";
							hasDocument |= reader.LocalName == "Document";
						}
					}
				}
			}
			catch (XmlException)
			{
				hasQuery = hasDocument = false;
			}
			isStatic = !hasQuery;
			isHybrid = hasDocument;
		}
	}
}
