// Stand-in for the maker's GARRETRA.EnhancedEditor library: EnhancedEditorControl, the program editor, here a plain-text
// editor built on RichTextBox (no syntax colouring or folding).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GARRETRA.EnhancedEditor
{
	/// <summary>
	/// The program editor: a plain-text RichTextBox (Text, SelectedText, Cut/Copy/Paste, SelectAll, Find, ReadOnly are
	/// RichTextBox's) in the editor font, telling where the caret is and when an edit of a read-only document is refused.
	/// It keeps its own undo history: the text and selection after each change.
	/// </summary>
	public class EnhancedEditorControl : RichTextBox
	{
		private static Font s_EditorFont = new Font(FontFamily.GenericMonospace, 10f);
		private static event EventHandler s_FontChanged;
		private readonly List<Tuple<string, int, int>> m_History = new List<Tuple<string, int, int>>();
		private int m_HistoryIndex = -1;
		private bool m_Restoring;

		/// <summary>Creates an empty editor in the editor font.</summary>
		public EnhancedEditorControl()
		{
			AcceptsTab = true;
			WordWrap = false;
			DetectUrls = false;
			HideSelection = false;
			ScrollBars = RichTextBoxScrollBars.ForcedBoth;
			Font = s_EditorFont;
			s_FontChanged += OnEditorFontChanged;
		}

		/// <summary>The caret moved (or the selection changed).</summary>
		public event EventHandler<CaretPositionEventArgs> CaretMoved;

		/// <summary>An edit was refused (the document is read-only).</summary>
		public event EventHandler<DocumentEditResultEventArgs> EditError;

		/// <summary>The caret's line (1-based).</summary>
		public int Line
		{
			get { return GetLineFromCharIndex(SelectionStart) + 1; }
		}

		/// <summary>The caret's column (1-based).</summary>
		public int Column
		{
			get { return SelectionStart - GetFirstCharIndexFromLine(Line - 1) + 1; }
		}

		/// <summary>The text; setting it starts a new undo history.</summary>
		public override string Text
		{
			get { return base.Text; }
			set
			{
				base.Text = value;
				m_History.Clear();
				m_History.Add(Tuple.Create(base.Text, SelectionStart, SelectionLength));
				m_HistoryIndex = 0;
			}
		}

		/// <summary>Goes back to the text and selection before the last change.</summary>
		public new void Undo()
		{
			if (m_HistoryIndex > 0)
			{
				Restore(m_HistoryIndex - 1);
			}
		}

		/// <summary>Does the last undone change again.</summary>
		public new void Redo()
		{
			if (m_HistoryIndex < m_History.Count - 1)
			{
				Restore(m_HistoryIndex + 1);
			}
		}

		/// <summary>Pastes the clipboard's text (as plain text).</summary>
		public new void Paste()
		{
			if (ReadOnly)
			{
				OnEditError();
			}
			else
			{
				Paste(DataFormats.GetFormat(DataFormats.UnicodeText));
			}
		}

		/// <summary>
		/// Shows the editor options for the given file types (e.g. ".garretra|.log"): here the editor font, applied to every open editor.
		/// </summary>
		/// <param name="fileTypes">the file types the options are for, separated by '|'</param>
		/// <param name="defaultFileType">the file type shown first</param>
		/// <param name="readOnly">true to show the options without changing them</param>
		/// <param name="owner">the window handle of the owner</param>
		public static void EditorOptionsDialog(string fileTypes, string defaultFileType, bool readOnly, IntPtr owner)
		{
			using (FontDialog dlg = new FontDialog())
			{
				dlg.Font = s_EditorFont;
				dlg.FixedPitchOnly = true;
				dlg.ShowEffects = false;
				if (dlg.ShowDialog(Control.FromHandle(owner)) == DialogResult.OK && !readOnly)
				{
					s_EditorFont = dlg.Font;
					if (s_FontChanged != null)
					{
						s_FontChanged(null, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>Tells of caret moves.</summary>
		protected override void OnSelectionChanged(EventArgs e)
		{
			base.OnSelectionChanged(e);
			if (!m_Restoring && m_HistoryIndex >= 0 && m_History[m_HistoryIndex].Item1 == Text)
			{
				m_History[m_HistoryIndex] = Tuple.Create(Text, SelectionStart, SelectionLength);
			}
			if (CaretMoved != null)
			{
				CaretMoved(this, new CaretPositionEventArgs(Line, Column));
			}
		}

		/// <summary>Keeps the changed text in the undo history (dropping the undone changes after it).</summary>
		protected override void OnTextChanged(EventArgs e)
		{
			if (!m_Restoring)
			{
				m_History.RemoveRange(m_HistoryIndex + 1, m_History.Count - m_HistoryIndex - 1);
				m_History.Add(Tuple.Create(Text, SelectionStart, SelectionLength));
				m_HistoryIndex++;
			}
			base.OnTextChanged(e);
		}

		/// <summary>Refuses typing in a read-only document with <see cref="EditError"/>.</summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (ReadOnly && !char.IsControl(e.KeyChar))
			{
				OnEditError();
			}
			base.OnKeyPress(e);
		}

		/// <summary>Stops following the editor font.</summary>
		protected override void Dispose(bool disposing)
		{
			s_FontChanged -= OnEditorFontChanged;
			base.Dispose(disposing);
		}

		private void OnEditError()
		{
			if (EditError != null)
			{
				EditError(this, new DocumentEditResultEventArgs(DocumentEditResult.ReadOnly));
			}
		}

		private void Restore(int index)
		{
			m_HistoryIndex = index;
			m_Restoring = true;
			try
			{
				base.Text = m_History[index].Item1;
				Select(m_History[index].Item2, m_History[index].Item3);
			}
			finally
			{
				m_Restoring = false;
			}
		}

		private void OnEditorFontChanged(object sender, EventArgs e)
		{
			Font = s_EditorFont;
		}
	}
}
