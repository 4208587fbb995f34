using System;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements;

namespace GARRETRA.EG.ProjectElementViews
{
	/// <summary>
	/// Shows formatted text: an RTF result or file (read-only), or a note, which the user edits in place.
	/// </summary>
	public class RtfView : TextElementView
	{
		private readonly RichTextBox m_Box;
		private bool m_Loading;
		private bool m_IsRtf;

		/// <summary>
		/// Creates the view of an RTF result or file, or of a note.
		/// </summary>
		public RtfView(Element element)
			: base(element)
		{
			m_Box = new RichTextBox();
			m_Box.Dock = DockStyle.Fill;
			m_Box.HideSelection = false;
			m_Box.ContextMenuStrip = CreateContextMenu();
			m_Box.TextChanged += HandleTextChanged;
			Controls.Add(m_Box);
			LoadView();
		}

		/// <summary>
		/// The text box the edit commands work on.
		/// </summary>
		protected override RichTextBox ActiveBox
		{
			get { return m_Box; }
		}

		/// <summary>
		/// The text the view prints.
		/// </summary>
		protected override string ContentText
		{
			get { return m_Box.Text; }
		}

		/// <summary>
		/// Reads the note's text or the file again.
		/// </summary>
		protected override void UpdateView()
		{
			string content;
			bool editable = Element is Note;
			try
			{
				content = ReadElementText();
			}
			catch (ViewException ex)
			{
				content = ex.Message;
				editable = false;
			}
			ShowContent(content, editable);
		}

		/// <summary>
		/// Shows RTF (or plain) text; the user may change it only when it is editable.
		/// </summary>
		protected void ShowContent(string content, bool editable)
		{
			m_Loading = true;
			try
			{
				m_IsRtf = content.StartsWith(@"{\rtf", StringComparison.Ordinal);
				if (m_IsRtf)
				{
					try
					{
						m_Box.Rtf = content;
					}
					catch (ArgumentException)
					{
						m_IsRtf = false;
						m_Box.Text = content;
					}
				}
				else
				{
					m_Box.Text = content;
				}
				m_Box.ReadOnly = !editable;
			}
			finally
			{
				m_Loading = false;
			}
		}

		private void HandleTextChanged(object sender, EventArgs e)
		{
			Note note = Element as Note;
			if (!m_Loading && !m_Box.ReadOnly && note != null)
			{
				note.Text = m_IsRtf ? m_Box.Rtf : m_Box.Text;
			}
		}
	}
}
