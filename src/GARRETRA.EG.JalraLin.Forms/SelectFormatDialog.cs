using System;
using System.Drawing;
using System.Windows.Forms;

namespace GARRETRA.EG.JalraLin.Forms
{
	/// <summary>
	/// Asks for a file format out of a file-dialog filter ("Name|*.ext|Name|*.ext").
	/// </summary>
	public class SelectFormatDialog : Form
	{
		private readonly ListBox m_Formats = new ListBox();
		private string[] m_Parts = new string[0];

		/// <summary>Builds the dialog.</summary>
		public SelectFormatDialog()
		{
			Text = "Select Format";
			ClientSize = new Size(340, 240);
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			m_Formats.Dock = DockStyle.Fill;
			m_Formats.DoubleClick += delegate { if (m_Formats.SelectedIndex >= 0) { DialogResult = DialogResult.OK; } };
			Controls.Add(m_Formats);
			Controls.Add(DialogButtons.Create(this, "OK"));
		}

		/// <summary>The formats offered, as a file-dialog filter; the first one is selected.</summary>
		public string Filter
		{
			get { return string.Join("|", m_Parts); }
			set
			{
				m_Parts = (value ?? string.Empty).Split('|');
				if (m_Parts.Length % 2 != 0)
					throw new ArgumentException("A filter needs a pattern after each name.", "value");
				m_Formats.Items.Clear();
				for (int i = 0; i < m_Parts.Length; i += 2)
				{
					m_Formats.Items.Add(m_Parts[i]);
				}
				if (m_Formats.Items.Count > 0)
					m_Formats.SelectedIndex = 0;
			}
		}

		/// <summary>The position of the chosen format in the filter (0 for the first), or -1.</summary>
		public int SelectedFilterIndex
		{
			get { return m_Formats.SelectedIndex; }
		}

		/// <summary>The extension of the chosen format with its dot (".csv"): that of its first pattern.</summary>
		public string SelectedExtension
		{
			get
			{
				int index = m_Formats.SelectedIndex;
				if (index < 0)
					return string.Empty;
				string pattern = m_Parts[index * 2 + 1].Split(';')[0].Trim();
				int dot = pattern.LastIndexOf('.');
				return dot < 0 || pattern.EndsWith(".*") ? string.Empty : pattern.Substring(dot);
			}
		}
	}
}
