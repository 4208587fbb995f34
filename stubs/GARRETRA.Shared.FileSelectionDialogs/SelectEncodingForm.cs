// Stand-in for the maker's GARRETRA.Shared library: SelectEncodingForm, the choice of the text encoding of a saved file.
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;

namespace GARRETRA.Shared.FileSelectionDialogs
{
	/// <summary>
	/// Lets the user choose the encoding of a file to save; OK stores it in the SaveAsPath.
	/// </summary>
	public class SelectEncodingForm : Form
	{
		private readonly ComboBox m_Encodings = new ComboBox();
		private readonly TextBox m_Preview = new TextBox();

		/// <summary>Creates the form for <paramref name="path"/>, its current encoding selected.</summary>
		public SelectEncodingForm(SaveAsPath path)
		{
			Text = "Select Encoding - " + path.FileName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			ClientSize = new Size(380, 190);
			m_Encodings.DropDownStyle = ComboBoxStyle.DropDownList;
			m_Encodings.SetBounds(12, 12, 356, 24);
			foreach (EncodingInfo info in Encoding.GetEncodings())
			{
				m_Encodings.Items.Add(info.DisplayName);
				if (path.Encoding != null && info.CodePage == path.Encoding.CodePage)
				{
					m_Encodings.SelectedIndex = m_Encodings.Items.Count - 1;
				}
			}
			m_Preview.Multiline = true;
			m_Preview.ReadOnly = true;
			m_Preview.SetBounds(12, 44, 356, 100);
			m_Encodings.SelectedIndexChanged += delegate { m_Preview.Text = "Sample text as written in " + Selected().WebName + ": äöü ß é ñ €"; };
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			ok.SetBounds(212, 154, 75, 25);
			cancel.SetBounds(293, 154, 75, 25);
			ok.Click += delegate { path.Encoding = Selected(); };
			Controls.AddRange(new Control[] { m_Encodings, m_Preview, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>Hides the preview of the encoded text.</summary>
		public void HidePreview()
		{
			m_Preview.Visible = false;
		}

		private Encoding Selected()
		{
			int index = Math.Max(0, m_Encodings.SelectedIndex);
			return Encoding.GetEncodings()[index].GetEncoding();
		}
	}
}
