using System;
using System.IO;
using System.Text;
using System.Xml;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A flow step that writes the content of an element (data, code, a log, a result, a file) to a file,
	/// on this computer or in a library folder of a server.
	/// </summary>
	public class ExportTask : SourceElementTask
	{
		private string m_DestinationPath = string.Empty;
		private bool m_Overwrite = true;

		/// <summary>Creates the task (used when reading a project file).</summary>
		protected ExportTask()
		{
		}

		/// <summary>Creates the export of <paramref name="source"/>, as a step of the given container.</summary>
		public ExportTask(Element source, string container, ProjectCollection project)
			: base(source, project == null ? "Export" : project.GetDefaultTaskName(TaskType.Export), container)
		{
		}

		/// <summary>An export.</summary>
		public override TaskType TypeOfTask
		{
			get { return TaskType.Export; }
		}

		/// <summary>The export image.</summary>
		protected override Images.IMAGEID IconID
		{
			get { return Images.IMAGEID.GARRETRA_16X16_EXPORT_AS_STEP; }
		}

		/// <summary>The file the content is written to.</summary>
		public string DestinationPath
		{
			get { return m_DestinationPath; }
			set { m_DestinationPath = value ?? string.Empty; }
		}

		/// <summary>True to replace an existing file; otherwise the run fails when the file exists.</summary>
		public bool Overwrite
		{
			get { return m_Overwrite; }
			set { m_Overwrite = value; }
		}

		/// <summary>The file name proposed for the export: the source's own file name, or its label with its content's extension.</summary>
		public string DefaultFileName
		{
			get
			{
				Element source = RealSource;
				IExportable exportable = source as IExportable;
				IFileElement file = source as IFileElement;
				if (exportable != null)
				{
					string name = exportable.DefaultFileName;
					// Adds the extension only when the name has none.
					return Path.HasExtension(name) ? name : name + "." + exportable.DefaultExtension;
				}
				if (file != null && !string.IsNullOrEmpty(file.LocalFilePath))
				{
					return Path.GetFileName(file.LocalFilePath);
				}
				// The last fallback is a bare label with no extension.
				return source == null ? Label : source.Label;
			}
		}

		/// <summary>
		/// Prepares the run with the current settings: links the source into the task and writes the code that records
		/// the export in the log.
		/// </summary>
		/// <exception cref="InvalidOperationException">No destination is set, or the source is gone.</exception>
		public void SetupJobRecipe(ProjectCollection project)
		{
			Element source = RequireSource();
			if (m_DestinationPath.Length == 0)
			{
				throw new InvalidOperationException(string.Format("'{0}' has no destination file.", Label));
			}
			// Links the source only after the destination check has passed.
			LinkSource();
			StringBuilder code = new StringBuilder();
			code.AppendFormat("/* Export of {0} */", source.Label.Replace("*/", "* /")).AppendLine();
			// Semicolons in the label become commas so the %put statement ends at its own ";".
			code.AppendFormat("%put NOTE: {0} was written to {1}.;", source.Label.Replace(";", ","), Quote(m_DestinationPath)).AppendLine();
			SubmitString = code.ToString();
		}

		/// <summary>Writes the source's content to the destination file.</summary>
		/// <exception cref="IOException">The file exists and may not be replaced.</exception>
		/// <exception cref="NotSupportedException">The source has no content that can be written to a file.</exception>
		protected internal override void PrepareRun()
		{
			Element source = RequireSource();
			if (m_DestinationPath.Length == 0)
			{
				throw new InvalidOperationException(string.Format("'{0}' has no destination file.", Label));
			}
			// Checked before anything is written, so with Overwrite off an existing file makes the
			// run fail untouched.
			if (!m_Overwrite && File.Exists(m_DestinationPath))
			{
				throw new IOException(string.Format("The file '{0}' exists and may not be replaced.", m_DestinationPath));
			}
			// Creates any missing folders of the destination; a relative path is taken from the
			// current directory.
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_DestinationPath)));
			IExportable exportable = source as IExportable;
			IFileElement file = source as IFileElement;
			// Exportable content comes first, and copying the element's own file is the fallback.
			if (exportable != null)
			{
				exportable.Export(new SaveAsPath(new FileInfo(m_DestinationPath)));
			}
			else if (file != null && File.Exists(file.LocalFilePath))
			{
				// Overwrites freely here, since the Overwrite rule was already checked above.
				File.Copy(file.LocalFilePath, m_DestinationPath, true);
			}
			else
			{
				throw new NotSupportedException(string.Format("'{0}' has no content that can be exported.", source.Label));
			}
		}

		/// <summary>Writes the destination.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			// Base writes its attributes first, so this type's child nodes must follow the base
			// call.
			base.WriteXml(writer);
			writer.WriteElementString("Destination", m_DestinationPath);
			writer.WriteElementString("Overwrite", m_Overwrite ? "true" : "false");
		}

		/// <summary>Reads what WriteXml wrote.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			m_DestinationPath = ReadChildText(node, "Destination", string.Empty);
			// A missing value reads as true, which matches the field's default.
			m_Overwrite = ReadChildText(node, "Overwrite", "true") == "true";
		}
	}
}
