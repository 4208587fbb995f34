using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GARRETRA.EG.ProjectElements.Forms
{
	/// <summary>
	/// Two lists side by side: the project items that may be chosen, and the chosen items in their order,
	/// with Add, Remove, Move Up and Move Down.
	/// </summary>
	internal class ElementListPicker : TableLayoutPanel
	{
		private readonly ListBox m_Available = new ListBox();
		private readonly ListBox m_Chosen = new ListBox();

		/// <summary>Creates the picker with the captions of its two lists.</summary>
		internal ElementListPicker(string availableCaption, string chosenCaption)
		{
			ColumnCount = 4;
			RowCount = 2;
			ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
			ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
			ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			RowStyles.Add(new RowStyle(SizeType.AutoSize));
			RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			Controls.Add(new Label { Text = availableCaption, AutoSize = true }, 0, 0);
			Controls.Add(new Label { Text = chosenCaption, AutoSize = true }, 2, 0);
			m_Available.Dock = m_Chosen.Dock = DockStyle.Fill;
			m_Available.SelectionMode = SelectionMode.MultiExtended;
			Controls.Add(m_Available, 0, 1);
			Controls.Add(ButtonColumn(Command("&Add >", delegate { AddSelected(); }), Command("< &Remove", delegate { RemoveSelected(); })), 1, 1);
			Controls.Add(m_Chosen, 2, 1);
			Controls.Add(ButtonColumn(Command("Move &Up", delegate { MoveSelected(-1); }), Command("Move &Down", delegate { MoveSelected(1); })), 3, 1);
		}

		/// <summary>The items that may be chosen.</summary>
		internal ListBox Available
		{
			get { return m_Available; }
		}

		/// <summary>The chosen items, in order.</summary>
		internal ListBox Chosen
		{
			get { return m_Chosen; }
		}

		/// <summary>
		/// Fills the lists; the chosen IDs are looked up in <paramref name="project"/> (among the available items when it is null),
		/// and those found nowhere are left out.
		/// </summary>
		internal void Fill(IEnumerable<Element> available, IEnumerable<string> chosenIDs, ProjectCollection project)
		{
			List<Element> items = new List<Element>(available);
			m_Available.Items.AddRange(items.ToArray());
			foreach (string id in chosenIDs)
			{
				Element element = project != null ? project.GetElement(id) : items.Find(e => e.ID == id);
				if (element != null)
				{
					m_Chosen.Items.Add(element);
				}
			}
		}

		/// <summary>The IDs of the chosen items, in order.</summary>
		internal List<string> ChosenIDs
		{
			get
			{
				List<string> ids = new List<string>();
				foreach (Element element in m_Chosen.Items)
				{
					ids.Add(element.ID);
				}
				return ids;
			}
		}

		/// <summary>Adds the selected available items that are not chosen yet at the end of the chosen list.</summary>
		internal void AddSelected()
		{
			foreach (Element element in m_Available.SelectedItems)
			{
				if (!m_Chosen.Items.Contains(element))
				{
					m_Chosen.Items.Add(element);
				}
			}
		}

		/// <summary>Removes the selected chosen item.</summary>
		internal void RemoveSelected()
		{
			if (m_Chosen.SelectedIndex >= 0)
			{
				m_Chosen.Items.RemoveAt(m_Chosen.SelectedIndex);
			}
		}

		/// <summary>Moves the selected chosen item up (-1) or down (+1).</summary>
		internal void MoveSelected(int step)
		{
			int index = m_Chosen.SelectedIndex;
			int target = index + step;
			if (index < 0 || target < 0 || target >= m_Chosen.Items.Count)
			{
				return;
			}
			object item = m_Chosen.Items[index];
			m_Chosen.Items.RemoveAt(index);
			m_Chosen.Items.Insert(target, item);
			m_Chosen.SelectedIndex = target;
		}

		private static Button Command(string text, EventHandler click)
		{
			Button button = new Button { Text = text, AutoSize = true };
			button.Click += click;
			return button;
		}

		private static Control ButtonColumn(params Button[] buttons)
		{
			FlowLayoutPanel column = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, WrapContents = false };
			column.Controls.AddRange(buttons);
			return column;
		}
	}
}
