using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GARRETRA.EG.ProjectElements.Forms
{
	/// <summary>
	/// Edits an ordered list: its name and the runnable items of the project (programs, tasks, stored processes)
	/// it runs one after another. Run and Save both close with OK and keep the changes; DialogState tells them apart.
	/// The list must be in its project, which supplies the items.
	/// </summary>
	public class OrderedListDialog : Form
	{
		private readonly OrderList m_List;
		private readonly TextBox m_Name = new TextBox();
		private readonly ElementListPicker m_Items = new ElementListPicker("Project items:", "Run in this order:");

		/// <summary>Creates the dialog on <paramref name="list"/>.</summary>
		public OrderedListDialog(OrderList list)
		{
			if (list == null)
			{
				throw new ArgumentNullException("list");
			}
			m_List = list;
			DialogLayout.InitDialog(this, "Ordered List", 600, 360);
			TableLayoutPanel grid = DialogLayout.AddGrid(this);
			DialogLayout.AddRow(grid, "&Name:", m_Name, false).Text = list.Label;
			DialogLayout.AddRow(grid, null, m_Items, true);
			List<Element> runnable = new List<Element>();
			if (list.Project != null)
			{
				foreach (Element element in list.Project.GetElementList())
				{
					if (element is IRunnable)
					{
						runnable.Add(element);
					}
				}
			}
			m_Items.Fill(runnable, list.ItemIDs, list.Project);

			FlowLayoutPanel buttons = DialogLayout.AddButtonRow(this);
			CancelButton = DialogLayout.AddButton(buttons, "Cancel", DialogResult.Cancel);
			DialogLayout.AddButton(buttons, "&Save", DialogResult.None).Click += delegate { Close(DialogStates.SaveOnly); };
			Button run = DialogLayout.AddButton(buttons, "&Run", DialogResult.None);
			run.Click += delegate { Close(DialogStates.Normal); };
			AcceptButton = run;
		}

		/// <summary>Normal when the user chose Run, SaveOnly when the user chose Save.</summary>
		public DialogStates DialogState { get; private set; }

		/// <summary>The lists of the dialog.</summary>
		internal ElementListPicker Items
		{
			get { return m_Items; }
		}

		private void Close(DialogStates state)
		{
			if (!Apply(state))
			{
				MessageBox.Show(this, "Enter a name and add at least one item to run.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			DialogResult = DialogResult.OK;
		}

		/// <summary>Writes the name and the items into the list; false (nothing changed) when the name is empty or no item is chosen.</summary>
		internal bool Apply(DialogStates state)
		{
			string name = m_Name.Text.Trim();
			if (name.Length == 0 || m_Items.Chosen.Items.Count == 0)
			{
				return false;
			}
			m_List.ItemIDs.Clear();
			m_List.ItemIDs.AddRange(m_Items.ChosenIDs);
			if (name != m_List.Label)
			{
				if (m_List.Project != null)
				{
					m_List.Project.RenameElement(m_List, name);
				}
				else
				{
					m_List.Label = name;
				}
			}
			DialogState = state;
			m_List.OnUpdateView(EventArgs.Empty);
			return true;
		}
	}
}
