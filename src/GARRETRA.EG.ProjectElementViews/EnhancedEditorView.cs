using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.Utilities;
using GARRETRA.EnhancedEditor;

namespace GARRETRA.EG.ProjectElementViews
{
	/// <summary>
	/// Shows a program, code, log or text result in the program editor. A program (CodeTask) is
	/// edited in place: every change goes to its code, and the code or the selection can be run.
	/// Everything else is read-only; typing into it raises EditError.
	/// </summary>
	public class EnhancedEditorView : TextElementView, ICodeCommands
	{
		private static readonly Regex s_StepStart = new Regex(@"^\s*(\d+\s+)?(data|proc)\b", RegexOptions.IgnoreCase);
		private static readonly Regex s_StepEnd = new Regex(@"\b(run|quit)\s*;", RegexOptions.IgnoreCase);
		private static readonly Regex s_Problem = new Regex(@"^\s*(ERROR|WARNING)\b", RegexOptions.IgnoreCase);
		private static readonly Dictionary<string, string> s_Macros = new Dictionary<string, string>();
		private static readonly Dictionary<string, string> s_Abbreviations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private static string s_LastMacro;

		private readonly List<EnhancedEditorControl> m_Editors = new List<EnhancedEditorControl>();
		private readonly ContextMenuStrip m_ContextMenu;
		private EnhancedEditorControl m_Editor;
		private CodeCommandSplitStyle m_SplitStyle = CodeCommandSplitStyle.None;
		private StringBuilder m_Recording;
		private string m_FullText;
		private bool m_ReadOnly;
		private bool m_Updating;
		private ToolStripItem m_Run;
		private ToolStripItem m_RunSelection;
		private ToolStripItem m_SelectServer;

		/// <summary>
		/// Raised when the user changed the text, or the text was read again (the program may now be modified, or saved).
		/// </summary>
		public event EventHandler EditChange;

		/// <summary>
		/// Raised when the caret moves.
		/// </summary>
		public event EventHandler<CaretPositionEventArgs> CaretMoved;

		/// <summary>
		/// Raised when the user tries to change a read-only document.
		/// </summary>
		public event EventHandler<DocumentEditResultEventArgs> EditError;

		/// <summary>
		/// Creates the editor view of a program, code, log or text file.
		/// </summary>
		public EnhancedEditorView(Element element)
			: base(element)
		{
			CodeTask codeTask = element as CodeTask;
			m_ReadOnly = codeTask == null || codeTask.IsReadOnly;
			m_ContextMenu = CreateContextMenu();
			LayoutPanes();
			LoadView();
		}

		#region Properties

		/// <summary>
		/// True when the program's code was changed since it was last saved to its file.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				SubmitableElement program = Element as SubmitableElement;
				return program != null && program.IsViewDirty;
			}
		}

		/// <summary>
		/// True when the document cannot be changed.
		/// </summary>
		public bool ReadOnly
		{
			get { return m_ReadOnly; }
		}

		/// <summary>
		/// The caret's line (1-based).
		/// </summary>
		public int Line
		{
			get { return m_Editor.Line; }
		}

		/// <summary>
		/// The caret's column (1-based).
		/// </summary>
		public int Column
		{
			get { return m_Editor.Column; }
		}

		/// <summary>
		/// The text shown (the whole text, also while collapsed).
		/// </summary>
		internal string EditorText
		{
			get { return m_FullText ?? m_Editors[0].Text; }
		}

		/// <summary>
		/// The pane that has (or last had) the focus.
		/// </summary>
		protected override RichTextBox ActiveBox
		{
			get { return m_Editor; }
		}

		#endregion

		#region Showing the element

		/// <summary>
		/// Reads the text of the element again.
		/// </summary>
		protected override void UpdateView()
		{
			CodeTask codeTask = Element as CodeTask;
			if (codeTask != null)
			{
				m_ReadOnly = codeTask.IsReadOnly;
			}
			string text;
			try
			{
				text = ReadElementText().Replace("\r\n", "\n");
			}
			catch (ViewException ex)
			{
				m_ReadOnly = true;
				text = ex.Message;
			}
			if (m_FullText != null)
			{
				m_FullText = text;
				text = Collapse(text);
			}
			SetText(text, null);
			foreach (EnhancedEditorControl editor in m_Editors)
			{
				editor.ReadOnly = m_ReadOnly || m_FullText != null;
			}
			if (Element is Log)
			{
				m_Editor.SelectionStart = m_Editor.TextLength;
				m_Editor.ScrollToCaret();
			}
			if (EditChange != null)
			{
				EditChange(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The text the view prints.
		/// </summary>
		protected override string ContentText
		{
			get { return EditorText; }
		}

		private void SetText(string text, EnhancedEditorControl except)
		{
			m_Updating = true;
			try
			{
				foreach (EnhancedEditorControl editor in m_Editors)
				{
					if (editor != except && editor.Text != text)
					{
						int caret = editor.SelectionStart;
						editor.Text = text;
						editor.SelectionStart = Math.Min(caret, editor.TextLength);
					}
				}
			}
			finally
			{
				m_Updating = false;
			}
		}

		private void HandleTextChanged(object sender, EventArgs e)
		{
			if (m_Updating)
			{
				return;
			}
			EnhancedEditorControl source = (EnhancedEditorControl)sender;
			SetText(source.Text, source);
			CodeTask codeTask = Element as CodeTask;
			if (codeTask != null && !m_ReadOnly && m_FullText == null)
			{
				codeTask.SubmitString = source.Text;
			}
			if (EditChange != null)
			{
				EditChange(this, EventArgs.Empty);
			}
		}

		private void HandleKeyPress(object sender, KeyPressEventArgs e)
		{
			EnhancedEditorControl editor = (EnhancedEditorControl)sender;
			if (m_Recording != null && (!char.IsControl(e.KeyChar) || e.KeyChar == '\b' || e.KeyChar == '\r' || e.KeyChar == '\t'))
			{
				m_Recording.Append(e.KeyChar);
			}
			if ((e.KeyChar == ' ' || e.KeyChar == '\t') && !editor.ReadOnly && ExpandAbbreviation(editor) && e.KeyChar == '\t')
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Raises EditError: the document is read-only.
		/// </summary>
		protected override void RefuseEdit()
		{
			if (EditError != null)
			{
				EditError(this, new DocumentEditResultEventArgs(DocumentEditResult.ReadOnly));
			}
		}

		#endregion

		#region Panes

		private EnhancedEditorControl CreateEditor()
		{
			EnhancedEditorControl editor = new EnhancedEditorControl();
			editor.Dock = DockStyle.Fill;
			editor.ContextMenuStrip = m_ContextMenu;
			if (m_Editors.Count > 0)
			{
				editor.Text = m_Editors[0].Text;
				editor.ReadOnly = m_Editors[0].ReadOnly;
			}
			editor.TextChanged += HandleTextChanged;
			editor.KeyPress += HandleKeyPress;
			// Mono raises no Enter for the view (a form inside the main window) itself: the editor's tells the main window.
			editor.Enter += delegate { m_Editor = editor; OnEnter(EventArgs.Empty); };
			editor.CaretMoved += delegate(object sender, CaretPositionEventArgs e)
			{
				if (editor == m_Editor && CaretMoved != null)
				{
					CaretMoved(this, e);
				}
			};
			editor.EditError += delegate(object sender, DocumentEditResultEventArgs e)
			{
				if (EditError != null)
				{
					EditError(this, e);
				}
			};
			return editor;
		}

		private void LayoutPanes()
		{
			int count = m_SplitStyle == CodeCommandSplitStyle.None ? 1 : m_SplitStyle == CodeCommandSplitStyle.Both ? 4 : 2;
			while (m_Editors.Count < count)
			{
				m_Editors.Add(CreateEditor());
			}
			while (m_Editors.Count > count)
			{
				m_Editors[m_Editors.Count - 1].Dispose();
				m_Editors.RemoveAt(m_Editors.Count - 1);
			}
			if (!m_Editors.Contains(m_Editor))
			{
				m_Editor = m_Editors[0];
			}

			Control content;
			switch (m_SplitStyle)
			{
				case CodeCommandSplitStyle.Stacked:
					content = Split(Orientation.Horizontal, m_Editors[0], m_Editors[1]);
					break;
				case CodeCommandSplitStyle.SideBySide:
					content = Split(Orientation.Vertical, m_Editors[0], m_Editors[1]);
					break;
				case CodeCommandSplitStyle.Both:
					content = Split(Orientation.Horizontal, Split(Orientation.Vertical, m_Editors[0], m_Editors[1]), Split(Orientation.Vertical, m_Editors[2], m_Editors[3]));
					break;
				default:
					content = m_Editors[0];
					break;
			}
			Control old = Controls.Count > 0 ? Controls[0] : null;
			Controls.Clear();
			Controls.Add(content);
			if (old != null && !(old is EnhancedEditorControl))
			{
				old.Dispose();
			}
		}

		private static SplitContainer Split(Orientation orientation, Control first, Control second)
		{
			SplitContainer split = new SplitContainer();
			split.Dock = DockStyle.Fill;
			split.Orientation = orientation;
			first.Dock = second.Dock = DockStyle.Fill;
			split.Panel1.Controls.Add(first);
			split.Panel2.Controls.Add(second);
			split.SizeChanged += delegate
			{
				int size = orientation == Orientation.Horizontal ? split.Height : split.Width;
				if (size > split.Panel1MinSize + split.Panel2MinSize + split.SplitterWidth)
				{
					split.SplitterDistance = (size - split.SplitterWidth) / 2;
				}
			};
			return split;
		}

		#endregion

		#region Context menu

		/// <summary>
		/// Adds Run, Run Selection and Select Server, and the clipboard commands.
		/// </summary>
		protected override void AddContextCommands(ToolStripItemCollection items)
		{
			m_Run = AddCommand(items, "&Run", ElementViewEventType.RunElement);
			m_RunSelection = AddCommand(items, "Run Se&lection", ElementViewEventType.RunSelectedCode);
			m_SelectServer = AddCommand(items, "Select Ser&ver...", ElementViewEventType.ChangeServerForCodeTask);
			items.Add(new ToolStripSeparator());
			items.Add("Cu&t", null, delegate { Cut(); });
			items.Add("&Copy", null, delegate { Copy(); });
			items.Add("&Paste", null, delegate { Paste(); });
			items.Add("Select A&ll", null, delegate { SelectAll(); });
		}

		/// <summary>
		/// Shows the run commands for programs only.
		/// </summary>
		protected override void UpdateContextCommands()
		{
			m_Run.Visible = Element is SubmitableElement;
			m_Run.Enabled = CanRun;
			m_RunSelection.Visible = m_SelectServer.Visible = Element is CodeTask;
			m_RunSelection.Enabled = CanRunSelection;
		}

		#endregion

		#region ICodeCommands

		/// <summary>True when the program can run.</summary>
		public bool CanRun
		{
			get
			{
				SubmitableElement program = Element as SubmitableElement;
				return program != null && program.CanRun;
			}
		}

		/// <summary>True when the program has selected code that can run.</summary>
		public bool CanRunSelection
		{
			get { return Element is CodeTask && m_FullText == null && m_Editor.SelectedText.Trim().Length > 0; }
		}

		/// <summary>The selected code, to run.</summary>
		public string RunSelection
		{
			get { return m_Editor.SelectedText; }
		}

		/// <summary>True when no macro is being recorded and the document can change.</summary>
		public bool CanRecordNewMacro
		{
			get { return m_Recording == null && !m_ReadOnly; }
		}

		/// <summary>True while a macro is being recorded.</summary>
		public bool CanStopRecordingMacro
		{
			get { return m_Recording != null; }
		}

		/// <summary>How the editor is split into panes that show the same document.</summary>
		public CodeCommandSplitStyle SplitStyle
		{
			get { return m_SplitStyle; }
			set
			{
				if (m_SplitStyle != value)
				{
					m_SplitStyle = value;
					LayoutPanes();
				}
			}
		}

		/// <summary>Starts recording what the user types.</summary>
		public void RecordNewMacro()
		{
			m_Recording = new StringBuilder();
			m_Editor.Focus();
		}

		/// <summary>Stops recording and keeps the macro under the name the user gives.</summary>
		public void StopRecordingMacro()
		{
			if (m_Recording == null)
			{
				return;
			}
			string keys = m_Recording.ToString();
			m_Recording = null;
			if (keys.Length == 0)
			{
				MessageBox.Show(DialogOwner, "Nothing was typed while recording; no macro was kept.", "Macros", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			string name = PromptForText("Macros", "Name of the new macro:", "Macro" + (s_Macros.Count + 1));
			if (!string.IsNullOrEmpty(name))
			{
				s_Macros[name] = keys;
				s_LastMacro = name;
			}
		}

		/// <summary>Runs the last recorded macro (or lets the user choose one when there is none).</summary>
		public void RunMacro()
		{
			if (s_LastMacro != null && s_Macros.ContainsKey(s_LastMacro))
			{
				PlayMacro(s_Macros[s_LastMacro]);
			}
			else
			{
				ShowMacros();
			}
		}

		/// <summary>Lists the macros, to run or delete them.</summary>
		public void ShowMacros()
		{
			using (Form dialog = new Form())
			{
				ListBox list = new ListBox();
				list.SetBounds(12, 12, 250, 160);
				list.Items.AddRange(new List<string>(s_Macros.Keys).ToArray());
				Button run = new Button();
				run.Text = "Run";
				run.SetBounds(272, 12, 75, 23);
				run.DialogResult = DialogResult.OK;
				Button delete = new Button();
				delete.Text = "Delete";
				delete.SetBounds(272, 41, 75, 23);
				delete.Click += delegate
				{
					if (list.SelectedItem != null)
					{
						s_Macros.Remove((string)list.SelectedItem);
						list.Items.Remove(list.SelectedItem);
					}
				};
				Button close = new Button();
				close.Text = "Close";
				close.SetBounds(272, 149, 75, 23);
				close.DialogResult = DialogResult.Cancel;
				dialog.Text = "Macros";
				dialog.ClientSize = new System.Drawing.Size(359, 184);
				dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
				dialog.StartPosition = FormStartPosition.CenterParent;
				dialog.MinimizeBox = dialog.MaximizeBox = dialog.ShowInTaskbar = false;
				dialog.Controls.AddRange(new Control[] { list, run, delete, close });
				dialog.CancelButton = close;
				if (dialog.ShowDialog(DialogOwner) == DialogResult.OK && list.SelectedItem != null)
				{
					s_LastMacro = (string)list.SelectedItem;
					PlayMacro(s_Macros[s_LastMacro]);
				}
			}
		}

		/// <summary>Types the keys of a macro at the caret.</summary>
		internal void PlayMacro(string keys)
		{
			if (m_Editor.ReadOnly)
			{
				RefuseEdit();
				return;
			}
			foreach (char key in keys)
			{
				if (key == '\b')
				{
					if (m_Editor.SelectionLength == 0 && m_Editor.SelectionStart > 0)
					{
						m_Editor.Select(m_Editor.SelectionStart - 1, 1);
					}
					m_Editor.SelectedText = string.Empty;
				}
				else
				{
					m_Editor.SelectedText = key == '\r' ? "\n" : key.ToString();
				}
			}
		}

		/// <summary>Makes an abbreviation for the selected text (or for a text the user types).</summary>
		public void AddAbbreviation()
		{
			string name = PromptForText("Add Abbreviation", "Abbreviation (typed, then Space or Tab, to insert the text):", string.Empty);
			if (string.IsNullOrEmpty(name) || !Regex.IsMatch(name, @"^\w+$"))
			{
				return;
			}
			string text = m_Editor.SelectedText;
			if (text.Length == 0)
			{
				text = PromptForText("Add Abbreviation", "Text that '" + name + "' stands for:", string.Empty);
			}
			if (!string.IsNullOrEmpty(text))
			{
				DefineAbbreviation(name, text);
			}
		}

		/// <summary>Makes the name an abbreviation of the text.</summary>
		internal static void DefineAbbreviation(string name, string text)
		{
			s_Abbreviations[name] = text;
		}

		private static bool ExpandAbbreviation(EnhancedEditorControl editor)
		{
			int end = editor.SelectionStart;
			int start = end;
			string text = editor.Text;
			while (start > 0 && (char.IsLetterOrDigit(text[start - 1]) || text[start - 1] == '_'))
			{
				start--;
			}
			string expansion;
			if (start == end || editor.SelectionLength > 0 || !s_Abbreviations.TryGetValue(text.Substring(start, end - start), out expansion))
			{
				return false;
			}
			editor.Select(start, end - start);
			editor.SelectedText = expansion;
			return true;
		}

		/// <summary>Lists the keys the editor answers to.</summary>
		public void ShowKeyboardBindings()
		{
			string bindings = "Ctrl+Z\tUndo\nCtrl+Y\tRedo\nCtrl+X\tCut\nCtrl+C\tCopy\nCtrl+V\tPaste\nCtrl+A\tSelect all\n"
				+ "Tab\tInsert a tab, or the text of the abbreviation before the caret\nSpace\tAlso inserts the text of the abbreviation before the caret";
			MessageBox.Show(DialogOwner, bindings, "Keyboard Shortcuts", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>Shows every line again after CollapseAll.</summary>
		public void ExpandAll()
		{
			if (m_FullText == null)
			{
				return;
			}
			string text = m_FullText;
			m_FullText = null;
			SetText(text, null);
			foreach (EnhancedEditorControl editor in m_Editors)
			{
				editor.ReadOnly = m_ReadOnly;
			}
		}

		/// <summary>
		/// Shows each step (DATA or PROC up to RUN or QUIT) as its first line only; the document
		/// cannot change until ExpandAll.
		/// </summary>
		public void CollapseAll()
		{
			if (m_FullText != null)
			{
				return;
			}
			m_FullText = m_Editors[0].Text;
			SetText(Collapse(m_FullText), null);
			foreach (EnhancedEditorControl editor in m_Editors)
			{
				editor.ReadOnly = true;
			}
		}

		private static string Collapse(string text)
		{
			StringBuilder collapsed = new StringBuilder();
			bool inStep = false;
			foreach (string line in text.Split('\n'))
			{
				if (s_StepStart.IsMatch(line))
				{
					collapsed.Append(line.TrimEnd()).Append(" ...\n");
					inStep = !s_StepEnd.IsMatch(line);
				}
				else if (!inStep)
				{
					collapsed.Append(line).Append('\n');
				}
				else if (s_StepEnd.IsMatch(line))
				{
					inStep = false;
				}
			}
			return collapsed.ToString(0, Math.Max(0, collapsed.Length - 1));
		}

		#endregion

		#region Edit commands

		/// <summary>True for a program that can change.</summary>
		public override bool CanFormatCode
		{
			get { return Element is SubmitableElement && !m_Editor.ReadOnly; }
		}

		/// <summary>Indents the program: the statements of each step one level in.</summary>
		public override void FormatCode()
		{
			if (!CanFormatCode)
			{
				RefuseEdit();
				return;
			}
			StringBuilder formatted = new StringBuilder();
			bool inStep = false;
			foreach (string raw in m_Editor.Text.Split('\n'))
			{
				string line = raw.Trim();
				if (s_StepStart.IsMatch(line))
				{
					inStep = !s_StepEnd.IsMatch(line);
				}
				else if (s_StepEnd.IsMatch(line))
				{
					inStep = false;
				}
				else if (inStep && line.Length > 0)
				{
					line = "\t" + line;
				}
				formatted.Append(line).Append('\n');
			}
			m_Editor.Select(0, m_Editor.TextLength);
			m_Editor.SelectedText = formatted.ToString(0, formatted.Length - 1);
		}

		/// <summary>
		/// Selects the next (or previous) ERROR or WARNING line of a log; false when there is none.
		/// </summary>
		public bool GoToProblem(bool forward)
		{
			string[] lines = m_Editor.Text.Split('\n');
			int step = forward ? 1 : -1;
			// The caret's own line counts too, unless it is the problem selected already.
			for (int i = m_Editor.GetLineFromCharIndex(m_Editor.SelectionStart) + (m_Editor.SelectionLength > 0 ? step : 0); i >= 0 && i < lines.Length; i += step)
			{
				if (s_Problem.IsMatch(lines[i]))
				{
					m_Editor.Select(m_Editor.GetFirstCharIndexFromLine(i), lines[i].Length);
					m_Editor.ScrollToCaret();
					return true;
				}
			}
			return false;
		}

		#endregion
	}
}
