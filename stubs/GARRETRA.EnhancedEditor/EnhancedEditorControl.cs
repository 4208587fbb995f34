// Stand-in for the maker's GARRETRA.EnhancedEditor library: EnhancedEditorControl, the program editor, here a plain-text
// editor built on RichTextBox (no syntax colouring or folding).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GARRETRA.EnhancedEditor
{
	/// <summary>
	/// The program editor: a plain-text RichTextBox (Text, SelectedText, Undo/Redo, Cut/Copy/Paste, SelectAll, Find, ReadOnly are
	/// RichTextBox's) in the editor font, telling where the caret is and when an edit of a read-only document is refused.
	/// </summary>
	public class EnhancedEditorControl : RichTextBox
	{
		private static Font s_EditorFont = new Font(FontFamily.GenericMonospace, 10f);
		private static event EventHandler s_FontChanged;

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
			if (CaretMoved != null)
			{
				CaretMoved(this, new CaretPositionEventArgs(Line, Column));
			}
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

		private void OnEditorFontChanged(object sender, EventArgs e)
		{
			Font = s_EditorFont;
		}
	}
}
