using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements.Forms;

namespace GARRETRA.EG.Controls.StyleEditor
{
	/// <summary>
	/// Lists the styles StyleFinder finds (built-in and the user's library) and shows the chosen one: where it
	/// comes from, its file and its style sheet. The accept button closes it with OK and the chosen style.
	/// </summary>
	public class StyleManagerDialog : Form
	{
		private readonly ListBox m_Styles = new ListBox();
		private readonly TextBox m_Details = new TextBox();

		/// <summary>Creates the dialog with the style named <paramref name="selectedName"/> chosen.</summary>
		public StyleManagerDialog(string title, string selectedName, string acceptText)
		{
			DialogLayout.InitDialog(this, title, 520, 420);
			TableLayoutPanel grid = DialogLayout.AddGrid(this);
			DialogLayout.AddRow(grid, "&Styles:", m_Styles, true);
			m_Details.Multiline = true;
			m_Details.ReadOnly = true;
			m_Details.WordWrap = false;
			m_Details.ScrollBars = ScrollBars.Both;
			DialogLayout.AddRow(grid, "Chosen:", m_Details, true);
			foreach (StyleInfo style in StyleFinder.Create().Styles)
			{
				m_Styles.Items.Add(style);
				if (style.Name == selectedName && m_Styles.SelectedIndex < 0)
				{
					m_Styles.SelectedItem = style;
				}
			}
			m_Styles.SelectedIndexChanged += delegate { ShowChosen(); };
			ShowChosen();

			FlowLayoutPanel buttons = DialogLayout.AddButtonRow(this);
			CancelButton = DialogLayout.AddButton(buttons, "Cancel", DialogResult.Cancel);
			AcceptButton = DialogLayout.AddButton(buttons, acceptText, DialogResult.OK);
		}

		/// <summary>The chosen style, or null.</summary>
		public StyleInfo SelectedStyle
		{
			get { return m_Styles.SelectedItem as StyleInfo; }
		}

		/// <summary>The list of the styles.</summary>
		internal ListBox Styles
		{
			get { return m_Styles; }
		}

		private void ShowChosen()
		{
			StyleInfo style = SelectedStyle;
			if (style == null)
			{
				m_Details.Text = m_Styles.Items.Count == 0 ? "No style was found." : string.Empty;
				return;
			}
			StringBuilder text = new StringBuilder();
			text.AppendLine(style.Name + (style.Category == StyleFinder.eCategory.BuiltIn ? " (built-in)" : " (my styles)"));
			text.AppendLine(style.Url);
			text.AppendLine();
			text.Append(File.Exists(style.Url) ? File.ReadAllText(style.Url) : string.Empty);
			m_Details.Text = text.ToString().Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
		}
	}
}
