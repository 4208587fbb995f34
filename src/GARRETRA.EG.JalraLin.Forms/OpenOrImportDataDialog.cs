using System.Drawing;
using System.Windows.Forms;

namespace GARRETRA.EG.JalraLin.Forms
{
	/// <summary>
	/// Asks how a data file that can be imported is added to the project: opened where it is, or
	/// imported (copied into a data set of the project).
	/// </summary>
	public class OpenOrImportDataDialog : Form
	{
		/// <summary>How a data file is added to the project.</summary>
		public enum WayOfOpening
		{
			/// <summary>Opened where it is.</summary>
			Open,

			/// <summary>Imported into a data set.</summary>
			Import
		}

		private readonly RadioButton m_Open = new RadioButton();
		private readonly RadioButton m_Import = new RadioButton();

		/// <summary>Builds the dialog for the named file.</summary>
		public OpenOrImportDataDialog(string fileName)
		{
			Text = fileName;
			ClientSize = new Size(340, 130);
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			m_Open.Text = "Open the data where it is";
			m_Import.Text = "Import the data into the project";
			m_Open.Bounds = new Rectangle(12, 12, 316, 24);
			m_Import.Bounds = new Rectangle(12, 44, 316, 24);
			m_Open.Checked = true;
			Controls.Add(m_Open);
			Controls.Add(m_Import);
			Controls.Add(DialogButtons.Create(this, "OK"));
		}

		/// <summary>The way chosen.</summary>
		public WayOfOpening Way
		{
			get { return m_Import.Checked ? WayOfOpening.Import : WayOfOpening.Open; }
			set { (value == WayOfOpening.Import ? m_Import : m_Open).Checked = true; }
		}
	}
}
