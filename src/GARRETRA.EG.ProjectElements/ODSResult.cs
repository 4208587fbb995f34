using System;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using GARRETRA.Shared;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A result a run produced (HTML, PDF, RTF, listing, report package, image, ...), kept in a file on
	/// this machine; the element that produced it is its parent.
	/// </summary>
	public class ODSResult : Element, IFileElement, IExportable, ITaskInput
	{
		private static readonly Regex s_StyleSheet = new Regex("<link[^>]*rel=\"?stylesheet\"?[^>]*href=\"([^\"]+)\"", RegexOptions.IgnoreCase);

		/// <summary>The kinds of result.</summary>
		public enum ODSResultTypes
		{
			HTML,
			PDF,
			RTF,
			LST,
			ODSPackage,
			Image,
			Table,
			OtherResult,
			Log
		}

		/// <summary>Creates the element (used when reading a project file).</summary>
		protected ODSResult()
		{
		}

		/// <summary>Creates the result held by the file, produced by the given element.</summary>
		public ODSResult(string label, string filePath, ODSResultTypes resultType, Element producer)
			: base(label, producer == null ? string.Empty : producer.Container)
		{
			LocalFilePath = filePath;
			ResultType = resultType;
			if (producer != null)
			{
				ParentID = producer.ID;
			}
		}

		/// <summary>The kind of result.</summary>
		public ODSResultTypes ResultType { get; private set; }

		/// <summary>The ID of the element that produced the result.</summary>
		public string Parent => ParentID;

		/// <summary>A result.</summary>
		public override ElementType Type => ElementType.ODSResult;

		/// <summary>The result image.</summary>
		protected override Images.IMAGEID IconID => ResultType == ODSResultTypes.Image ? Images.IMAGEID.PIECHART : Images.IMAGEID.REPORT;

		#region File

		/// <summary>The file holding the result.</summary>
		public string LocalFilePath { get; private set; }

		/// <summary>The file the server wrote, which the result is downloaded from; null for a result made here.</summary>
		public string ServerFilePath { get; private set; }

		/// <summary>Takes the file the server wrote for a run: the result is to be downloaded from it anew.</summary>
		internal void SetServerFile(string serverFilePath)
		{
			ServerFilePath = serverFilePath;
			LocalFilePath = Path.Combine(SharedEnvironment.ApplicationTempFolder, "Result_" + ID + Path.GetExtension(serverFilePath));
			File.Delete(LocalFilePath);
		}

		/// <summary>The result file and the files beside it that it uses (images, style sheets).</summary>
		public StringCollection AllLocalFilePaths
		{
			get
			{
				StringCollection files = new StringCollection();
				files.Add(LocalFilePath);
				if (ResultType == ODSResultTypes.HTML && IsCached)
				{
					string folder = Path.GetDirectoryName(LocalFilePath);
					foreach (string file in Directory.GetFiles(folder))
					{
						if (!files.Contains(file) && File.ReadAllText(LocalFilePath).IndexOf(Path.GetFileName(file), StringComparison.OrdinalIgnoreCase) >= 0)
						{
							files.Add(file);
						}
					}
				}
				return files;
			}
		}

		/// <summary>True when the result file is on this machine: the project file keeps the result (see WriteXml).</summary>
		public bool Embedded => IsCached;

		/// <summary>True when the result file is on this machine.</summary>
		public bool IsCached => !string.IsNullOrEmpty(LocalFilePath) && File.Exists(LocalFilePath);

		/// <summary>Raised by EnsureCached once it has downloaded the result file to this machine.</summary>
		public event EventHandler FileCached;

		/// <summary>Makes sure the result file is on this machine: when it is not, downloads it from the server and raises FileCached.</summary>
		/// <exception cref="FileNotFoundException">The result file is gone.</exception>
		public void EnsureCached()
		{
			if (IsCached)
			{
				return;
			}
			if (string.IsNullOrEmpty(ServerFilePath) || !File.Exists(ServerFilePath))
			{
				throw new FileNotFoundException(string.Format("The result '{0}' is no longer available.", Label), LocalFilePath);
			}
			File.Copy(ServerFilePath, LocalFilePath);
			FileCached?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>True when the result file is there to be exported.</summary>
		public bool CanExport => IsCached;

		/// <summary>True when the result file is there to be sent.</summary>
		public bool CanSend => IsCached;

		/// <summary>Makes sure the result file is complete before it is used elsewhere (e.g. published).</summary>
		public void Flush()
		{
			if (!IsCached)
			{
				throw new FileNotFoundException(string.Format("The result '{0}' is no longer available.", Label), LocalFilePath);
			}
		}

		/// <summary>True for a picture.</summary>
		public bool IsImage => ResultType == ODSResultTypes.Image;

		/// <summary>The address of the style sheet an HTML result uses, or null.</summary>
		public string StyleReference
		{
			get
			{
				if (ResultType != ODSResultTypes.HTML || !IsCached)
				{
					return null;
				}
				Match match = s_StyleSheet.Match(File.ReadAllText(LocalFilePath));
				return match.Success ? match.Groups[1].Value : null;
			}
		}

		/// <summary>True when a report can be made from the result.</summary>
		public bool CanCreateReport => IsCached && ResultType != ODSResultTypes.Log;

		/// <summary>True when a report snapshot can be made from the result.</summary>
		public bool CanCreateReportSnapshot => CanCreateReport;

		/// <summary>
		/// Refuses report packages written by releases before 9.1.3 SP4, which cannot be exported.
		/// </summary>
		/// <exception cref="NotSupportedException">The result is such a report package.</exception>
		public void VerifyThisIsNotPre913ServicePack4GarretraReport()
		{
			if (ResultType != ODSResultTypes.ODSPackage || !IsCached)
			{
				return;
			}
			using (StreamReader reader = new StreamReader(LocalFilePath))
			{
				char[] head = new char[512];
				int read = reader.Read(head, 0, head.Length);
				string start = new string(head, 0, read);
				Match version = Regex.Match(start, "version=\"(\\d+)\\.(\\d+)");
				if (version.Success && (int.Parse(version.Groups[1].Value) < 9
					|| (int.Parse(version.Groups[1].Value) == 9 && int.Parse(version.Groups[2].Value) < 1)))
				{
					throw new NotSupportedException(string.Format("The report '{0}' was written by an old release and cannot be exported.", Label));
				}
			}
		}

		#endregion

		#region Export

		/// <summary>The extension of the result file, without the dot.</summary>
		public string DefaultExtension
		{
			get
			{
				switch (ResultType)
				{
					case ODSResultTypes.HTML: return "htm";
					case ODSResultTypes.PDF: return "pdf";
					case ODSResultTypes.RTF: return "rtf";
					case ODSResultTypes.LST: return "lst";
					case ODSResultTypes.ODSPackage: return "srx";
					default: return Path.GetExtension(LocalFilePath ?? string.Empty).TrimStart('.');
				}
			}
		}

		/// <summary>The label with the extension.</summary>
		public string DefaultFileName => Label + "." + DefaultExtension;

		/// <summary>Copies the result file to the path.</summary>
		public void Export(SaveAsPath path)
		{
			if (path == null || path.fileInfo == null)
			{
				throw new ArgumentNullException("path");
			}
			EnsureCached();
			File.Copy(LocalFilePath, path.fileInfo.FullName, true);
		}

		/// <summary>RTF and HTML results can be opened in a word processor.</summary>
		public override bool CanSendToWord => ResultType == ODSResultTypes.RTF || ResultType == ODSResultTypes.HTML;

		/// <summary>HTML results can be opened in a spreadsheet.</summary>
		public override bool CanSendToExcel => ResultType == ODSResultTypes.HTML;

		/// <summary>Pictures can be put in a presentation.</summary>
		public override bool CanSendToPowerPoint => ResultType == ODSResultTypes.Image || ResultType == ODSResultTypes.HTML;

		#endregion

		/// <summary>Writes the kind and the files, and the result itself when it is on this machine (as a Content child node).</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("ResultType", ResultType.ToString());
			writer.WriteAttributeString("File", LocalFilePath ?? string.Empty);
			writer.WriteAttributeString("ServerFile", ServerFilePath ?? string.Empty);
			base.WriteXml(writer);
			if (IsCached)
			{
				writer.WriteElementString("Content", Convert.ToBase64String(File.ReadAllBytes(LocalFilePath)));
			}
		}

		/// <summary>Reads the kind and the files; a result the project keeps is written to a file of this machine again.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			ODSResultTypes type;
			ResultType = Enum.TryParse(ReadAttribute(node, "ResultType", "HTML"), out type) ? type : ODSResultTypes.OtherResult;
			LocalFilePath = ReadAttribute(node, "File", null);
			ServerFilePath = ReadAttribute(node, "ServerFile", null);
			string content = ReadChildText(node, "Content", null);
			if (content != null)
			{
				LocalFilePath = Path.Combine(SharedEnvironment.ApplicationTempFolder, "Result_" + ID + Path.GetExtension(LocalFilePath ?? string.Empty));
				File.WriteAllBytes(LocalFilePath, Convert.FromBase64String(content));
			}
		}
	}
}
