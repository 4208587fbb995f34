using System;
using System.Media;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.Utilities;
using GARRETRA.EnhancedEditor;

namespace GARRETRA.EG.ProjectElementViews
{
	/// <summary>
	/// The base of the views that show their element as text in a RichTextBox (the program editor,
	/// the RTF view): the Edit menu's commands work on the text box that has the focus.
	/// </summary>
	public abstract class TextElementView : ElementView, IEditCommands
	{
		private string m_LastFind;

		/// <summary>
		/// Creates the view of the element.
		/// </summary>
		protected TextElementView(Element element)
			: base(element)
		{
		}

		/// <summary>
		/// The text box the commands work on.
		/// </summary>
		protected abstract RichTextBox ActiveBox { get; }

		/// <summary>
		/// Tells the user that the document cannot be changed.
		/// </summary>
		protected virtual void RefuseEdit()
		{
			SystemSounds.Beep.Play();
		}

		/// <summary>
		/// Gives the editing keys to the edit commands, so that a read-only document refuses them
		/// and text is pasted as the view pastes it.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			switch (keyData)
			{
				case Keys.Control | Keys.Z:
					Undo();
					return true;
				case Keys.Control | Keys.Y:
					Redo();
					return true;
				case Keys.Control | Keys.X:
					Cut();
					return true;
				case Keys.Control | Keys.C:
					Copy();
					return true;
				case Keys.Control | Keys.V:
					Paste();
					return true;
				case Keys.Control | Keys.A:
					SelectAll();
					return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		#region IEditCommands

		/// <summary>True when there is text to search.</summary>
		public bool CanFind
		{
			get { return ActiveBox.TextLength > 0; }
		}

		/// <summary>True when the document can change.</summary>
		public bool CanReplace
		{
			get { return !ActiveBox.ReadOnly; }
		}

		/// <summary>True when the document is code that can be indented.</summary>
		public virtual bool CanFormatCode
		{
			get { return false; }
		}

		/// <summary>Undoes the last change.</summary>
		public void Undo()
		{
			EnhancedEditorControl editor = ActiveBox as EnhancedEditorControl;
			if (editor != null)
			{
				editor.Undo();
			}
			else
			{
				ActiveBox.Undo();
			}
		}

		/// <summary>Does the last undone change again.</summary>
		public void Redo()
		{
			EnhancedEditorControl editor = ActiveBox as EnhancedEditorControl;
			if (editor != null)
			{
				editor.Redo();
			}
			else
			{
				ActiveBox.Redo();
			}
		}

		/// <summary>Moves the selection to the clipboard.</summary>
		public void Cut()
		{
			if (ActiveBox.ReadOnly)
			{
				RefuseEdit();
			}
			else
			{
				ActiveBox.Cut();
			}
		}

		/// <summary>Copies the selection to the clipboard.</summary>
		public void Copy()
		{
			ActiveBox.Copy();
		}

		/// <summary>Inserts the clipboard's content.</summary>
		public void Paste()
		{
			EnhancedEditorControl editor = ActiveBox as EnhancedEditorControl;
			if (editor != null)
			{
				editor.Paste();
			}
			else if (ActiveBox.ReadOnly)
			{
				RefuseEdit();
			}
			else
			{
				ActiveBox.Paste();
			}
		}

		/// <summary>Deletes the selection, or the character after the caret.</summary>
		public void Delete()
		{
			RichTextBox box = ActiveBox;
			if (box.ReadOnly)
			{
				RefuseEdit();
				return;
			}
			if (box.SelectionLength == 0 && box.SelectionStart < box.TextLength)
			{
				box.Select(box.SelectionStart, 1);
			}
			box.SelectedText = string.Empty;
		}

		/// <summary>Selects the whole document.</summary>
		public void SelectAll()
		{
			ActiveBox.Select(0, ActiveBox.TextLength);
		}

		/// <summary>Deletes the whole document.</summary>
		public void ClearAll()
		{
			if (ActiveBox.ReadOnly)
			{
				RefuseEdit();
			}
			else
			{
				ActiveBox.Select(0, ActiveBox.TextLength);
				ActiveBox.SelectedText = string.Empty;
			}
		}

		/// <summary>Asks for a text and selects its next occurrence.</summary>
		public void Find()
		{
			string text = PromptForText("Find", "Find what:", ActiveBox.SelectionLength > 0 ? ActiveBox.SelectedText : m_LastFind);
			if (!string.IsNullOrEmpty(text))
			{
				m_LastFind = text;
				if (!FindNext(text))
				{
					MessageBox.Show(DialogOwner, string.Format("Cannot find \"{0}\".", text), "Find", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
		}

		/// <summary>Selects the next occurrence (any case) after the selection, going on from the start; false when there is none.</summary>
		internal bool FindNext(string text)
		{
			RichTextBox box = ActiveBox;
			string content = box.Text;
			int start = Math.Min(box.SelectionStart + box.SelectionLength, content.Length);
			int index = content.IndexOf(text, start, StringComparison.OrdinalIgnoreCase);
			if (index < 0)
			{
				index = content.IndexOf(text, StringComparison.OrdinalIgnoreCase);
			}
			if (index < 0)
			{
				return false;
			}
			box.Select(index, text.Length);
			box.ScrollToCaret();
			return true;
		}

		/// <summary>Asks for a text and its replacement, and replaces every occurrence.</summary>
		public void Replace()
		{
			if (ActiveBox.ReadOnly)
			{
				RefuseEdit();
				return;
			}
			string text = PromptForText("Replace", "Find what:", ActiveBox.SelectionLength > 0 ? ActiveBox.SelectedText : m_LastFind);
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			m_LastFind = text;
			string replacement = PromptForText("Replace", "Replace \"" + text + "\" with:", string.Empty);
			if (replacement != null)
			{
				int count = ReplaceAll(text, replacement);
				MessageBox.Show(DialogOwner, string.Format("{0} occurrence(s) replaced.", count), "Replace", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>Replaces every occurrence of the text (any case), keeping the formatting around it; returns how many.</summary>
		internal int ReplaceAll(string text, string replacement)
		{
			RichTextBox box = ActiveBox;
			int count = 0;
			int index = box.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase);
			while (index >= 0)
			{
				box.Select(index, text.Length);
				box.SelectedText = replacement;
				count++;
				index = box.Text.IndexOf(text, index + replacement.Length, StringComparison.OrdinalIgnoreCase);
			}
			return count;
		}

		/// <summary>Indents the code (only views of code can).</summary>
		public virtual void FormatCode()
		{
			RefuseEdit();
		}

		/// <summary>Asks for a line number and puts the caret there.</summary>
		public void GoTo()
		{
			RichTextBox box = ActiveBox;
			int lines = box.GetLineFromCharIndex(box.TextLength) + 1;
			int current = box.GetLineFromCharIndex(box.SelectionStart) + 1;
			string answer = PromptForText("Go To Line", string.Format("Line number (1 - {0}):", lines), current.ToString());
			int line;
			if (answer != null && int.TryParse(answer, out line))
			{
				GoToLine(line);
			}
		}

		/// <summary>Puts the caret at the start of the line (1-based, kept within the document).</summary>
		internal void GoToLine(int line)
		{
			RichTextBox box = ActiveBox;
			int lines = box.GetLineFromCharIndex(box.TextLength) + 1;
			box.Select(box.GetFirstCharIndexFromLine(Math.Max(1, Math.Min(lines, line)) - 1), 0);
			box.ScrollToCaret();
		}

		#endregion
	}
}
