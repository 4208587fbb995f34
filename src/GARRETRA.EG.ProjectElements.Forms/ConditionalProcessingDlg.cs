using System;
using System.Windows.Forms;

namespace GARRETRA.EG.ProjectElements.Forms
{
	/// <summary>
	/// Sets the condition under which a task runs in its process flow: when the condition is on, the task
	/// belongs to the decision and runs only when the decision's condition (an expression on macro variables,
	/// e.g. <c>&amp;SYSERR = 0</c>) is true.
	/// </summary>
	public class ConditionalProcessingDlg : Form
	{
		private readonly Decision m_Decision;
		private readonly SubmitableElement m_Element;
		private readonly CheckBox m_Enabled = new CheckBox();
		private readonly TextBox m_Condition = new TextBox();

		/// <summary>
		/// Creates the dialog on the decision <paramref name="decision"/> (new or the one that already holds
		/// <paramref name="element"/>) for the task <paramref name="element"/>.
		/// </summary>
		public ConditionalProcessingDlg(Decision decision, SubmitableElement element)
		{
			if (decision == null)
			{
				throw new ArgumentNullException("decision");
			}
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			m_Decision = decision;
			m_Element = element;
			DialogLayout.InitDialog(this, "Condition", 440, 150);
			TableLayoutPanel grid = DialogLayout.AddGrid(this);
			m_Enabled.Text = string.Format("&Run \"{0}\" only when this condition is true:", element.Label);
			m_Enabled.AutoSize = true;
			m_Enabled.Checked = true;
			m_Enabled.CheckedChanged += delegate { m_Condition.Enabled = m_Enabled.Checked; };
			DialogLayout.AddRow(grid, null, m_Enabled, false);
			m_Condition.Text = decision.Condition;
			m_Condition.Enabled = m_Enabled.Checked;
			DialogLayout.AddRow(grid, "&Condition:", m_Condition, false);
			DialogLayout.AddRow(grid, null, new Label { Text = "Example: &SYSERR = 0 or &COUNT > 10", AutoSize = true }, false);

			FlowLayoutPanel buttons = DialogLayout.AddButtonRow(this);
			CancelButton = DialogLayout.AddButton(buttons, "Cancel", DialogResult.Cancel);
			Button ok = DialogLayout.AddButton(buttons, "OK", DialogResult.None);
			ok.Click += OnOk;
			AcceptButton = ok;
		}

		/// <summary>The decision after the dialog closed with OK: it holds the task when the condition is on, and no longer does when it is off.</summary>
		public Decision Decision
		{
			get { return m_Decision; }
		}

		private void OnOk(object sender, EventArgs e)
		{
			if (!Apply())
			{
				MessageBox.Show(this, "Enter the condition the task runs under.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			DialogResult = DialogResult.OK;
		}

		/// <summary>Writes the dialog's settings into the decision; false (and nothing changed) when the condition is on but empty.</summary>
		internal bool Apply()
		{
			if (!m_Enabled.Checked)
			{
				m_Decision.RemoveElement(m_Element);
				return true;
			}
			string condition = m_Condition.Text.Trim();
			if (condition.Length == 0)
			{
				return false;
			}
			m_Decision.Condition = condition;
			m_Decision.AddElement(m_Element);
			return true;
		}
	}
}
