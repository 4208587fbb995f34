using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GARRETRA.EG.ProjectElements.Forms
{
	/// <summary>
	/// Edits the contents of a report: its items (results, texts, images) in their order, to remove and reorder,
	/// and the results of the project, to add. OK writes the list into the report.
	/// </summary>
	public class ReportContentsDialog : Form
	{
		private readonly ReportBuilderElement m_Report;
		private readonly ElementListPicker m_Items = new ElementListPicker("Project results:", "Report contents:");

		/// <summary>Creates the dialog on <paramref name="report"/>.</summary>
		public ReportContentsDialog(ReportBuilderElement report)
		{
			if (report == null)
			{
				throw new ArgumentNullException("report");
			}
			m_Report = report;
			DialogLayout.InitDialog(this, "Edit Report Contents", 600, 360);
			TableLayoutPanel grid = DialogLayout.AddGrid(this);
			DialogLayout.AddRow(grid, null, m_Items, true);
			List<Element> results = new List<Element>();
			if (report.Project != null)
			{
				foreach (Element element in report.Project.GetElementList())
				{
					ODSResult result = element as ODSResult;
					if (result != null && result.CanCreateReport)
					{
						results.Add(result);
					}
				}
			}
			m_Items.Fill(results, new string[0], report.Project);
			foreach (ReportBuilderElement.ReportBuilderItem item in report.Items)
			{
				m_Items.Chosen.Items.Add(item);
			}

			FlowLayoutPanel buttons = DialogLayout.AddButtonRow(this);
			CancelButton = DialogLayout.AddButton(buttons, "Cancel", DialogResult.Cancel);
			Button ok = DialogLayout.AddButton(buttons, "OK", DialogResult.None);
			ok.Click += delegate { Apply(); DialogResult = DialogResult.OK; };
			AcceptButton = ok;
		}

		/// <summary>Writes the chosen items, in their order, into the report; an added result becomes a new item.</summary>
		internal void Apply()
		{
			List<object> chosen = new List<object>();
			foreach (object item in m_Items.Chosen.Items)
			{
				chosen.Add(item);
			}
			m_Report.Items.Clear();
			foreach (object item in chosen)
			{
				if (item is ODSResult)
				{
					m_Report.AddItem((ODSResult)item);
				}
				else
				{
					m_Report.Items.Add((ReportBuilderElement.ReportBuilderItem)item);
				}
			}
		}
	}
}
