using System;
using System.IO;
using System.Text;
using System.Xml;
using GARRETRA.EG.ProjectElements.Services;
using GARRETRA.Shared;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A program the user writes or opens: its text is kept in the project (embedded) or in a program
	/// file on disk (Decoder), and runs on the server named by Server.
	/// </summary>
	public class CodeTask : SubmitableElement, ISaveable, IExportable
	{
		/// <summary>The extension of program files, without the dot.</summary>
		public const string ProgramExtension = "garretra";

		/// <summary>Creates the element (used when reading a project file).</summary>
		protected CodeTask()
		{
			Embedded = true;
		}

		/// <summary>Creates a new, empty program in the given container.</summary>
		public CodeTask(string label, string container) : base(label, container)
		{
			Embedded = true;
		}

		/// <summary>Creates a program from a program file.</summary>
		/// <exception cref="FileNotFoundException">The file does not exist.</exception>
		public CodeTask(DNADecoder decoder, string container, ProjectCollection project) : base(decoder == null ? string.Empty : decoder.Name, container)
		{
			if (decoder == null)
			{
				throw new ArgumentNullException("decoder");
			}
			string path = DecoderFactory.GetLocalPath(decoder);
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				throw new FileNotFoundException(string.Format("The program file '{0}' was not found.", decoder.DisplayName), path);
			}
			Decoder = decoder;
			Embedded = false;
			string server = decoder.GetProperty(DNADecoder.eProperties.server);
			if (server.Length > 0)
			{
				Server = server;
			}
			base.SubmitString = File.ReadAllText(path);
		}

		/// <summary>Creates a program holding the code of a task (a code template).</summary>
		/// <exception cref="ElementException">No task was given (ExpectingTaskForParent).</exception>
		public CodeTask(SubmitableElement task, string container) : base(task == null ? string.Empty : "Code for " + task.Label, container)
		{
			if (task == null)
			{
				throw new ElementException(ElementExceptionType.ExpectingTaskForParent, "A program can only be made from a task.");
			}
			Embedded = true;
			Server = task.Server;
			base.SubmitString = task.SubmitString;
			foreach (ITaskInput input in task.InputData)
			{
				AddInputData(input);
			}
		}

		/// <summary>Creates a program holding the given code.</summary>
		/// <exception cref="ElementException">No code was given (ExpectingElementForParent).</exception>
		public CodeTask(Code code, string container) : base(code == null ? string.Empty : code.ParentedLabel, container)
		{
			if (code == null)
			{
				throw new ElementException(ElementExceptionType.ExpectingElementForParent, "A program can only be made from code.");
			}
			Embedded = true;
			if (code.Parent != null)
			{
				Server = code.Parent.Server;
			}
			base.SubmitString = code.Text;
		}

		/// <summary>The program file; null for an embedded program.</summary>
		public DNADecoder Decoder { get; private set; }

		/// <summary>True when the text is kept in the project rather than in a program file.</summary>
		public bool Embedded { get; private set; }

		/// <summary>True when the user may not change the text (set by the views from the user's rights).</summary>
		public bool IsReadOnly { get; set; }

		/// <summary>A program.</summary>
		public override TaskType TypeOfTask => TaskType.Code;

		/// <summary>The program image.</summary>
		protected override Images.IMAGEID IconID => Images.IMAGEID.GARRETRA_16X16_PROGRAM;

		/// <summary>The program's text.</summary>
		public string Text => SubmitString;

		/// <summary>The program's text; setting it marks the view and the project dirty.</summary>
		public override string SubmitString
		{
			get { return base.SubmitString; }
			set
			{
				if (base.SubmitString != (value ?? string.Empty))
				{
					base.SubmitString = value;
					IsViewDirty = true;
					if (Project != null)
					{
						Project.IsDirty = true;
					}
				}
			}
		}

		/// <summary>True when the program has a file to save to.</summary>
		public bool CanSave => !Embedded && !IsReadOnly;

		/// <summary>True: a program can always be saved to a new file.</summary>
		public bool CanSaveAs => true;

		/// <summary>garretra.</summary>
		public string DefaultExtension => ProgramExtension;

		/// <summary>The file name of the program, or the label with the program extension.</summary>
		public string DefaultFileName => Decoder != null ? Decoder.Name : Label + "." + ProgramExtension;

		/// <summary>Writes the text to the path.</summary>
		public void Export(SaveAsPath path)
		{
			if (path == null || path.fileInfo == null)
			{
				throw new ArgumentNullException("path");
			}
			File.WriteAllText(path.fileInfo.FullName, SubmitString, Encoding.UTF8);
		}

		/// <summary>Writes the text back to the program file.</summary>
		internal void SaveToFile()
		{
			if (!Embedded)
			{
				File.WriteAllText(DecoderFactory.GetLocalPath(Decoder), SubmitString, Encoding.UTF8);
				IsViewDirty = false;
			}
		}

		/// <summary>Writes the text to a new program file, which becomes the program's file (MainForm.SaveAsElement).</summary>
		internal void SaveAs(SaveAsPath path)
		{
			Export(path);
			Decoder = DecoderFactory.Create(path);
			Embedded = false;
			IsViewDirty = false;
		}

		/// <summary>Writes the file the program comes from.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			if (!Embedded)
			{
				writer.WriteAttributeString("File", Decoder.ToString());
			}
			base.WriteXml(writer);
		}

		/// <summary>Reads the program; a linked program takes the text of its file when the file is there.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			string file = ReadAttribute(node, "File", null);
			Embedded = file == null;
			Decoder = file == null ? null : new DNADecoder(file);
			base.ReadXml(node);
			if (!Embedded)
			{
				string path = DecoderFactory.GetLocalPath(Decoder);
				if (File.Exists(path))
				{
					base.SubmitString = File.ReadAllText(path);
				}
			}
		}
	}
}
