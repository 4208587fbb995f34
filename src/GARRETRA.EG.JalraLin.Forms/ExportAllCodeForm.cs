using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using log4net;
using GARRETRA.EG.ProjectElements;
using GARRETRA.Shared;

namespace GARRETRA.EG.JalraLin.Forms
{
	/// <summary>
	/// Exports the code of programs and tasks into one program file: the code of one task, of every task of
	/// a process flow, or of every task of the project. The user picks the items and the file; each item's
	/// code follows a comment line naming it.
	/// </summary>
	public class ExportAllCodeForm : Form
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(ExportAllCodeForm));

		private readonly CheckedListBox m_Items = new CheckedListBox();
		private readonly TextBox m_File = new TextBox();
		private string m_ExportedFolderDnaString = string.Empty;

		/// <summary>
		/// Exports the code of one task. doSendTo is true when the export was asked for on the task itself
		/// (defaultFileName is then its file name) and false when asked for on its log or generated code
		/// (the task's own program file name is proposed instead).
		/// </summary>
		public ExportAllCodeForm(ProjectCollection project, SubmitableElement se, string defaultFileName, bool doSendTo, string initialFolderDna)
			: this(new List<SubmitableElement> { se }, doSendTo ? defaultFileName : se.Label, initialFolderDna)
		{
		}

		/// <summary>Exports the code of the tasks of a process flow, or of the whole project when process is null.</summary>
		public ExportAllCodeForm(ProjectCollection project, Element process, string initialFolderDna)
			: this(ProgramsOf(project, process), process != null ? process.Label : project.Label, initialFolderDna)
		{
		}

		private ExportAllCodeForm(List<SubmitableElement> programs, string fileName, string initialFolderDna)
		{
			Text = "Export All Code";
			ClientSize = new Size(440, 320);
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;

			m_Items.Dock = DockStyle.Fill;
			m_Items.CheckOnClick = true;
			m_Items.DisplayMember = "Label";
			foreach (SubmitableElement program in programs)
			{
				m_Items.Items.Add(program, true);
			}

			if (string.IsNullOrEmpty(Path.GetExtension(fileName)) || fileName.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
				fileName = Path.GetFileNameWithoutExtension(fileName) + "." + CodeTask.ProgramExtension;
			m_File.Text = Path.Combine(FolderOf(initialFolderDna), fileName);

			Panel filePanel = new Panel();
			filePanel.Dock = DockStyle.Bottom;
			filePanel.Height = 32;
			Button browse = new Button();
			browse.Text = "Browse...";
			browse.Dock = DockStyle.Right;
			browse.Click += delegate { Browse(); };
			m_File.Dock = DockStyle.Fill;
			filePanel.Controls.Add(m_File);
			filePanel.Controls.Add(browse);

			Controls.Add(m_Items);
			Controls.Add(filePanel);
			Controls.Add(DialogButtons.Create(this, "Export"));
		}

		/// <summary>The folder written to (as a DNA string), once the export is done.</summary>
		public string ExportedFolderDnaString
		{
			get { return m_ExportedFolderDnaString; }
		}

		/// <summary>Writes the file when the user chose Export; a failure keeps the dialog open.</summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				try
				{
					List<SubmitableElement> programs = new List<SubmitableElement>();
					foreach (SubmitableElement program in m_Items.CheckedItems)
					{
						programs.Add(program);
					}
					string path = Path.GetFullPath(m_File.Text);
					Export(programs, path);
					m_ExportedFolderDnaString = new DNADecoder(Path.GetDirectoryName(path)).ToString();
				}
				catch (Exception ex)
				{
					_logger.Error("Export of the code failed", ex);
					MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Cancel = true;
				}
			}
			base.OnFormClosing(e);
		}

		/// <summary>Writes the code of the programs, each after a comment naming it, to the file.</summary>
		internal static void Export(List<SubmitableElement> programs, string path)
		{
			if (programs.Count == 0)
				throw new InvalidOperationException("No item is chosen.");
			StringBuilder code = new StringBuilder();
			foreach (SubmitableElement program in programs)
			{
				code.AppendFormat("/* ---- {0} ---- */", program.Label).AppendLine();
				code.AppendLine(program.SubmitString);
				code.AppendLine();
			}
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			System.IO.File.WriteAllText(path, code.ToString(), new UTF8Encoding(false));
		}

		/// <summary>The tasks with code in the process flow (or the project when process is null), in project order.</summary>
		internal static List<SubmitableElement> ProgramsOf(ProjectCollection project, Element process)
		{
			List<SubmitableElement> programs = new List<SubmitableElement>();
			IList<Element> elements = process != null ? project.GetAllElementsInContainer(process.ID) : project.GetElementList();
			foreach (Element element in elements)
			{
				SubmitableElement program = element as SubmitableElement;
				if (program != null && !string.IsNullOrEmpty(program.SubmitString))
					programs.Add(program);
			}
			return programs;
		}

		private static string FolderOf(string folderDna)
		{
			if (!string.IsNullOrEmpty(folderDna))
			{
				try
				{
					string folder = new DNADecoder(folderDna).GetProperty(DNADecoder.eProperties.FULLNAME_PC);
					if (Directory.Exists(folder))
						return folder;
				}
				catch (ArgumentException ex)
				{
					_logger.Warn("Ignoring the last export folder", ex);
				}
			}
			return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
		}

		private void Browse()
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Filter = "Programs (*." + CodeTask.ProgramExtension + ")|*." + CodeTask.ProgramExtension + "|All files (*.*)|*.*";
				dialog.InitialDirectory = Path.GetDirectoryName(m_File.Text);
				dialog.FileName = Path.GetFileName(m_File.Text);
				if (dialog.ShowDialog(this) == DialogResult.OK)
					m_File.Text = dialog.FileName;
			}
		}
	}
}
