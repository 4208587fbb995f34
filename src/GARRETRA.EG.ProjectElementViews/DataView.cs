using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.Utilities;

namespace GARRETRA.EG.ProjectElementViews
{
	/// <summary>
	/// Shows the columns and rows of a data set, read where the data set lives (DataSourceManager).
	/// Rows are read a page at a time as the user scrolls down. The data is protected (read-only)
	/// until the user turns protection off; the edits are then written back to the data set when
	/// protection is turned on again or the view closes.
	/// </summary>
	public class DataView : ElementView, IDataCommands
	{
		private const int DefaultPageSize = 100;

		private readonly DataSourceManager m_Source;
		private readonly DataGridView m_Grid;
		private readonly Label m_Status;
		private readonly int m_PageSize;
		private DataTable m_Table;
		private int m_RowsWanted;
		private bool m_AllRowsRead;
		private bool m_Editable;
		private bool m_Dirty;

		/// <summary>
		/// Creates the view of a data set (Data, a shortcut to data, or metadata-server data).
		/// </summary>
		/// <exception cref="ViewException">The element is missing or is not data.</exception>
		/// <exception cref="DataModelException">The data set cannot be read (MemberNotFoundException when it does not exist).</exception>
		public DataView(Element element)
			: this(element, 0)
		{
		}

		/// <summary>
		/// Creates the view of a data set, reading first the rows that fill the given height.
		/// </summary>
		public DataView(Element element, int height)
			: base(element)
		{
			m_Source = CreateSource(element);
			m_Grid = new DataGridView();
			m_Grid.Dock = DockStyle.Fill;
			m_Grid.ReadOnly = true;
			m_Grid.AllowUserToAddRows = false;
			m_Grid.AllowUserToDeleteRows = false;
			m_Grid.AllowUserToOrderColumns = true;
			m_Grid.BackgroundColor = SystemColors.Window;
			m_Grid.RowHeadersWidth = 60;
			m_Grid.ContextMenuStrip = CreateContextMenu();
			m_Grid.Scroll += delegate { ReadMoreIfAtEnd(); };
			m_Grid.RowPostPaint += HandleRowPostPaint;
			m_Status = new Label();
			m_Status.Dock = DockStyle.Bottom;
			m_Status.Height = 20;
			Controls.Add(m_Grid);
			Controls.Add(m_Status);

			// A page fills the given height plus one row, but is never under 10 rows; e.g. height
			// 400 with 22-pixel rows gives 400/22+1 = 19. A height of 0 or less gives 100.
			m_PageSize = height > 0 ? Math.Max(10, height / m_Grid.RowTemplate.Height + 1) : DefaultPageSize;
			m_RowsWanted = m_PageSize;
			LoadView();
		}

		private static DataSourceManager CreateSource(Element element)
		{
			Data data = element as Data;
			ShortCutToData shortcut = element as ShortCutToData;
			OMData omData = element as OMData;
			if (data != null)
			{
				return (DataSourceManager)data.GetOpenDataAccessor();
			}
			if (shortcut != null)
			{
				try
				{
					return (DataSourceManager)shortcut.GetOpenDataAccessor();
				}
				catch (ElementException ex)
				{
					// Callers get a ViewException whichever way the data fails to open.
					throw new ViewException(ex.Message, ex);
				}
			}
			if (omData != null)
			{
				return new DataSourceManager(omData.Decoder);
			}
			throw new ViewException(string.Format("'{0}' is not data and cannot be shown as a table.", element.Label));
		}

		#region Properties

		/// <summary>
		/// The rows read so far (all rows once the data is editable).
		/// </summary>
		internal DataTable Table
		{
			get { return m_Table; }
		}

		/// <summary>
		/// The grid that shows the rows.
		/// </summary>
		internal DataGridView Grid
		{
			get { return m_Grid; }
		}

		/// <summary>
		/// True when the data is not protected and can be changed.
		/// </summary>
		internal bool Editable
		{
			get { return m_Editable; }
		}

		#endregion

		#region Reading and writing

		/// <summary>
		/// Reads the data again (it changed, e.g. a task wrote it).
		/// </summary>
		protected override void UpdateView()
		{
			// A reread would replace unsaved edits, so it is skipped while they exist.
			if (!m_Dirty)
			{
				ReadData();
			}
		}

		/// <summary>
		/// The rows read so far, tab separated, with the column names first.
		/// </summary>
		protected override string ContentText
		{
			get
			{
				StringBuilder text = new StringBuilder();
				List<string> values = new List<string>();
				foreach (DataColumn column in m_Table.Columns)
				{
					values.Add(column.ColumnName);
				}
				text.AppendLine(string.Join("\t", values.ToArray()));
				foreach (DataRow row in m_Table.Rows)
				{
					if (row.RowState != DataRowState.Deleted)
					{
						// Values of a deleted row cannot be read, so such rows are left out.
						text.AppendLine(string.Join("\t", Array.ConvertAll(row.ItemArray, Convert.ToString)));
					}
				}
				return text.ToString();
			}
		}

		private void ReadData()
		{
			DataTable table;
			try
			{
				// Asks for one row more than wanted, so the extra row shows whether more rows
				// exist. When editable, -1 is passed and every row counts as read.
				table = m_Source.GetData(m_Editable ? -1 : m_RowsWanted + 1);
			}
			catch (DataModelException ex)
			{
				throw new ViewException(ex.Message, ex);
			}
			// E.g. 100 wanted, 101 asked: 101 returned means more exist, so the extra row is
			// dropped and the status says "or more".
			m_AllRowsRead = m_Editable || table.Rows.Count <= m_RowsWanted;
			if (!m_AllRowsRead)
			{
				table.Rows.RemoveAt(table.Rows.Count - 1);
			}
			// Taken before rebinding, which resets the scroll position; it is -1 when the grid has
			// no rows.
			int firstRow = m_Grid.FirstDisplayedScrollingRowIndex;
			table.RowChanged += delegate { m_Dirty = true; };
			table.RowDeleted += delegate { m_Dirty = true; };
			table.ColumnChanged += delegate { m_Dirty = true; };
			m_Table = table;
			// Cleared after the handlers are attached: the new table holds no edits yet.
			m_Dirty = false;
			m_Grid.DataSource = table;
			foreach (DataGridViewColumn column in m_Grid.Columns)
			{
				// Sorting would order only the rows read so far, and paging appends rows at the
				// end.
				column.SortMode = DataGridViewColumnSortMode.NotSortable;
			}
			if (firstRow > 0 && firstRow < m_Grid.RowCount)
			{
				m_Grid.FirstDisplayedScrollingRowIndex = firstRow;
			}
			UpdateStatus();
		}

		private void UpdateStatus()
		{
			m_Status.Text = string.Format("{0} column(s), {1}{2} row(s){3}", m_Table.Columns.Count, m_Table.Rows.Count,
				m_AllRowsRead ? string.Empty : " or more", m_Editable ? " - editing" : " - read-only");
		}

		/// <summary>
		/// Reads the next page of rows when the last row read is on the screen.
		/// </summary>
		internal void ReadMoreIfAtEnd()
		{
			if (m_AllRowsRead || m_Grid.RowCount == 0)
			{
				return;
			}
			// Counts partly shown rows too; e.g. first row 80 with 21 shown gives 101, which is at
			// least RowCount - 1 = 99, so the next page is read.
			int lastShown = Math.Max(0, m_Grid.FirstDisplayedScrollingRowIndex) + m_Grid.DisplayedRowCount(true);
			if (lastShown >= m_Grid.RowCount - 1)
			{
				m_RowsWanted += m_PageSize;
				ReadData();
			}
		}

		/// <summary>
		/// Writes the edits to the data set and tells the element's other views.
		/// </summary>
		internal void SaveChanges()
		{
			// Commits the cell being edited so its value is saved too.
			m_Grid.EndEdit();
			m_Source.SaveData(m_Table);
			// Stays set if SaveData throws, so the edits are still offered on close.
			m_Dirty = false;
			Element.OnUpdateView(EventArgs.Empty);
		}

		/// <summary>
		/// Ends the edit of the current cell and of its row: their changes become the data's, to be saved.
		/// </summary>
		private void EndEdits()
		{
			m_Grid.EndEdit();
			m_Grid.BindingContext[m_Table].EndCurrentEdit();
		}

		/// <summary>
		/// Offers to write unsaved edits before the view closes.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			// Must come before the m_Dirty test so an edit in progress counts as a change.
			EndEdits();
			// Nothing is asked when another handler already cancelled the close.
			if (m_Dirty && !e.Cancel)
			{
				DialogResult answer = MessageBox.Show(DialogOwner, string.Format("Save the changes to {0}?", Element.Label), Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
				if (answer == DialogResult.Yes)
				{
					SaveChanges();
				}
				// Cancel keeps the view open with its edits; No closes it without saving.
				e.Cancel = answer == DialogResult.Cancel;
			}
		}

		/// <summary>
		/// Closes the data the view read.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			ShortCutToData shortcut = Element as ShortCutToData;
			// Only Data, directly or behind a shortcut, has its accessor closed here.
			Data data = shortcut != null ? shortcut.ReferenceElement as Data : Element as Data;
			if (disposing && data != null)
			{
				data.CloseDataAccessor();
			}
			base.Dispose(disposing);
		}

		private void HandleRowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
		{
			// The number is the row's 1-based position in the grid, drawn right-aligned 4 pixels
			// inside the header.
			TextRenderer.DrawText(e.Graphics, (e.RowIndex + 1).ToString(), m_Grid.RowHeadersDefaultCellStyle.Font ?? Font,
				new Rectangle(e.RowBounds.Left, e.RowBounds.Top, m_Grid.RowHeadersWidth - 4, e.RowBounds.Height), SystemColors.ControlText,
				TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
		}

		#endregion

		#region IDataCommands

		/// <summary>
		/// Turns the protection of the data on or off. Turning it off reads every row; turning it
		/// on writes the edits to the data set.
		/// </summary>
		public void ReadOnly()
		{
			if (m_Editable)
			{
				// Edits are ended and saved before the grid is made read-only again.
				EndEdits();
				if (m_Dirty)
				{
					SaveChanges();
				}
				m_Editable = false;
				m_Grid.ReadOnly = true;
				m_Grid.AllowUserToDeleteRows = false;
			}
			else
			{
				// Set before ReadData so that every row is read and m_AllRowsRead becomes true.
				m_Editable = true;
				ReadData();
				m_Grid.ReadOnly = false;
				m_Grid.AllowUserToDeleteRows = true;
			}
			UpdateStatus();
		}

		/// <summary>Hides the selected rows.</summary>
		public void HideRows()
		{
			List<DataGridViewRow> rows = SelectedRows();
			m_Grid.CurrentCell = null;
			foreach (DataGridViewRow row in m_Grid.Rows)
			{
				// The row at the binding's position cannot be hidden: move it to a row that stays.
				if (row.Visible && !rows.Contains(row))
				{
					m_Grid.BindingContext[m_Table].Position = row.Index;
					break;
				}
			}
			foreach (DataGridViewRow row in rows)
			{
				row.Visible = false;
			}
		}

		/// <summary>Shows the hidden rows.</summary>
		public void ShowRows()
		{
			foreach (DataGridViewRow row in m_Grid.Rows)
			{
				row.Visible = true;
			}
		}

		/// <summary>Keeps the rows down to the current one on the screen while scrolling.</summary>
		public void HoldRows()
		{
			if (m_Grid.CurrentCell != null)
			{
				m_Grid.Rows[m_Grid.CurrentCell.RowIndex].Frozen = true;
			}
		}

		/// <summary>Lets the held rows scroll again.</summary>
		public void FreeRows()
		{
			foreach (DataGridViewRow row in m_Grid.Rows)
			{
				row.Frozen = false;
			}
		}

		/// <summary>Asks for the height of the selected rows.</summary>
		public void RowHeight()
		{
			List<DataGridViewRow> rows = SelectedRows();
			int height = AskSize("Row Height", "Height of the selected rows (pixels):", rows.Count > 0 ? rows[0].Height : m_Grid.RowTemplate.Height);
			foreach (DataGridViewRow row in rows)
			{
				// The grid throws on a height below the row's minimum, so the value is raised to
				// it.
				row.Height = Math.Max(row.MinimumHeight, height);
			}
		}

		/// <summary>Inserts an empty row above the current row.</summary>
		public void InsertRows()
		{
			// The cell being edited keeps its value in its own row.
			m_Grid.EndEdit();
			// Taken before EnsureEditable, which can reread the data and rebind the grid.
			int index = m_Grid.CurrentCell != null ? m_Grid.CurrentCell.RowIndex : 0;
			if (EnsureEditable())
			{
				// Clamped so an index past the last row appends.
				m_Table.Rows.InsertAt(m_Table.NewRow(), Math.Min(index, m_Table.Rows.Count));
				UpdateStatus();
			}
		}

		/// <summary>Adds an empty row at the end.</summary>
		public void AppendRow()
		{
			m_Grid.EndEdit();
			if (EnsureEditable())
			{
				m_Table.Rows.Add(m_Table.NewRow());
				// FirstVisibleColumn gives -1 when every column is hidden; column 0 is then used.
				m_Grid.CurrentCell = m_Grid.Rows[m_Grid.RowCount - 1].Cells[Math.Max(0, FirstVisibleColumn())];
				UpdateStatus();
			}
		}

		/// <summary>Shows the hidden columns.</summary>
		public void ShowColumns()
		{
			foreach (DataGridViewColumn column in m_Grid.Columns)
			{
				column.Visible = true;
			}
		}

		/// <summary>Keeps the columns up to the current one on the screen while scrolling.</summary>
		public void HoldColumns()
		{
			if (m_Grid.CurrentCell != null)
			{
				m_Grid.Columns[m_Grid.CurrentCell.ColumnIndex].Frozen = true;
			}
		}

		/// <summary>Hides the selected columns.</summary>
		public void HideColumns()
		{
			List<DataGridViewColumn> columns = SelectedColumns();
			m_Grid.CurrentCell = null;
			foreach (DataGridViewColumn column in columns)
			{
				column.Visible = false;
			}
		}

		/// <summary>Lets the held columns scroll again.</summary>
		public void FreeColumns()
		{
			foreach (DataGridViewColumn column in m_Grid.Columns)
			{
				column.Frozen = false;
			}
		}

		/// <summary>Asks for the width of the selected columns.</summary>
		public void ColumnWidth()
		{
			List<DataGridViewColumn> columns = SelectedColumns();
			int width = AskSize("Column Width", "Width of the selected columns (pixels):", columns.Count > 0 ? columns[0].Width : 100);
			foreach (DataGridViewColumn column in columns)
			{
				// The grid throws on a width below the column's minimum, so the value is raised to
				// it.
				column.Width = Math.Max(column.MinimumWidth, width);
			}
		}

		/// <summary>Asks for a name and inserts a new column before the current one.</summary>
		public void InsertColumns()
		{
			// Without a current cell the new column goes at the end.
			int index = m_Grid.CurrentCell != null ? m_Grid.CurrentCell.ColumnIndex : m_Table.Columns.Count;
			if (!EnsureEditable())
			{
				return;
			}
			string name = PromptForText("Insert Column", "Name of the new column:", "NewColumn");
			if (string.IsNullOrEmpty(name))
			{
				return;
			}
			if (m_Table.Columns.Contains(name))
			{
				ShowError(string.Format("There is already a column named {0}.", name));
				return;
			}
			m_Table.Columns.Add(name, typeof(string)).SetOrdinal(index);
			// Adding a column raises none of the table's change events, so the change is marked
			// here.
			m_Dirty = true;
			// Rebinding through null makes the grid rebuild its columns in the new order.
			m_Grid.DataSource = null;
			m_Grid.DataSource = m_Table;
			UpdateStatus();
		}

		private bool EnsureEditable()
		{
			// Asks only when protected; answering No leaves m_Editable false, so the caller does
			// nothing.
			if (!m_Editable && MessageBox.Show(DialogOwner, string.Format("{0} is protected. Turn off protection to change it?", Element.Label), Text,
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				ReadOnly();
			}
			return m_Editable;
		}

		private int AskSize(string caption, string prompt, int current)
		{
			string answer = PromptForText(caption, prompt, current.ToString());
			int size;
			// A cancelled prompt, a non-number, zero or a negative size keeps the current size.
			return answer != null && int.TryParse(answer, out size) && size > 0 ? size : current;
		}

		private List<DataGridViewRow> SelectedRows()
		{
			List<DataGridViewRow> rows = new List<DataGridViewRow>();
			foreach (DataGridViewCell cell in m_Grid.SelectedCells)
			{
				// A row with several selected cells is listed once.
				if (!rows.Contains(cell.OwningRow))
				{
					rows.Add(cell.OwningRow);
				}
			}
			return rows;
		}

		private List<DataGridViewColumn> SelectedColumns()
		{
			List<DataGridViewColumn> columns = new List<DataGridViewColumn>();
			foreach (DataGridViewCell cell in m_Grid.SelectedCells)
			{
				if (!columns.Contains(cell.OwningColumn))
				{
					columns.Add(cell.OwningColumn);
				}
			}
			return columns;
		}

		private int FirstVisibleColumn()
		{
			DataGridViewColumn column = m_Grid.Columns.GetFirstColumn(DataGridViewElementStates.Visible);
			return column == null ? -1 : column.Index;
		}

		#endregion
	}
}
