using System;
using System.Windows.Forms;

namespace GARRETRA.EG.ProjectElements.Forms
{
	/// <summary>
	/// Edits a document builder element: its title and the ordered list of project items
	/// (results, notes, logs, code) that make up the HTML document. OK builds the document.
	/// </summary>
	public class DocBuilderDialog : Form
	{
		private readonly DocBuilderElement m_Element;
		private readonly ProjectCollection m_Project;
		private readonly TextBox m_Title = new TextBox();
		private readonly ElementListPicker m_Items = new ElementListPicker("Project items:", "Document contents:");

		/// <summary>Creates the dialog on <paramref name="element"/>, offering the items of <paramref name="project"/>.</summary>
		public DocBuilderDialog(DocBuilderElement element, ProjectCollection project)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			if (project == null)
			{
				throw new ArgumentNullException("project");
			}
			m_Element = element;
			m_Project = project;
			DialogLayout.InitDialog(this, "Document Builder", 620, 380);
			TableLayoutPanel grid = DialogLayout.AddGrid(this);
			DialogLayout.AddRow(grid, "&Title:", m_Title, false).Text = element.Title;
			DialogLayout.AddRow(grid, null, m_Items, true);
			m_Items.Fill(DocBuilderElement.GetCandidates(project), element.ItemIDs, project);

			FlowLayoutPanel buttons = DialogLayout.AddButtonRow(this);
			CancelButton = DialogLayout.AddButton(buttons, "Cancel", DialogResult.Cancel);
			Button ok = DialogLayout.AddButton(buttons, "OK", DialogResult.None);
			ok.Click += OnOk;
			AcceptButton = ok;
		}

		private void OnOk(object sender, EventArgs e)
		{
			if (!Apply())
			{
				MessageBox.Show(this, "Add at least one project item to the document.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			DialogResult = DialogResult.OK;
		}

		/// <summary>Writes the title and items into the element and builds the document; false when no item is chosen.</summary>
		internal bool Apply()
		{
			if (m_Items.Chosen.Items.Count == 0)
			{
				return false;
			}
			m_Element.Title = m_Title.Text.Trim();
			m_Element.ItemIDs.Clear();
			m_Element.ItemIDs.AddRange(m_Items.ChosenIDs);
			m_Element.BuildDocument(m_Project);
			return true;
		}
	}
}
