using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements;

namespace GARRETRA.EG.JalraLin.Forms
{
	/// <summary>
	/// Lists the data sets that are open in views and closes those the user picks: for each one it raises
	/// CloseDataElement with the list item (whose Tag is the element) as sender.
	/// </summary>
	public class ViewOpenDataDlg : Form
	{
		private readonly ListView m_Data = new ListView();

		/// <summary>Raised for each data set to close; the sender is a ListViewItem whose Tag is the element.</summary>
		public event EventHandler CloseDataElement;

		/// <summary>Builds the dialog over the open data sets.</summary>
		public ViewOpenDataDlg(List<Element> elements)
		{
			Text = "Open Data Sets";
			ClientSize = new Size(380, 280);
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			m_Data.Dock = DockStyle.Fill;
			m_Data.View = View.Details;
			m_Data.FullRowSelect = true;
			m_Data.Columns.Add("Data", 350);
			foreach (Element element in elements)
			{
				ListViewItem item = new ListViewItem(element.Label);
				item.Tag = element;
				m_Data.Items.Add(item);
			}

			FlowLayoutPanel buttons = DialogButtons.Create(this, "Done");
			Button close = new Button();
			close.Text = "Close Data";
			close.Click += delegate { CloseSelected(); };
			buttons.Controls.Add(close);
			Controls.Add(m_Data);
			Controls.Add(buttons);
		}

		/// <summary>Closes the selected data sets and takes them off the list.</summary>
		internal void CloseSelected()
		{
			foreach (ListViewItem item in new List<ListViewItem>(ItemsOf(m_Data.SelectedItems)))
			{
				if (CloseDataElement != null)
					CloseDataElement(item, EventArgs.Empty);
				m_Data.Items.Remove(item);
			}
		}

		private static IEnumerable<ListViewItem> ItemsOf(ListView.SelectedListViewItemCollection items)
		{
			foreach (ListViewItem item in items)
			{
				yield return item;
			}
		}
	}
}
