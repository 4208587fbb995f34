// Stand-in for the maker's OLAP viewer control (GARRETRA.OCT.OLAPFrameControl), which shows the views of a cube
// (tables and charts) with their panes. The viewer is outside code and is not rebuilt. This plain stand-in computes
// the cube from its data set: the character columns are the dimensions, the numeric columns the measures, summed by
// the row dimension; a table is shown as text columns, a chart as a bar of '#' for each value of the table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace GARRETRA.OCT.OLAPFrameControl
{
	/// <summary>
	/// Shows a cube as views (a table or a chart), tabbed or tiled, with panes beside them. Views are synchronized
	/// (sorting, pivoting and drilling act on all of them) until desynchronized; Back and Forward go through the
	/// states the views had.
	/// </summary>
	public class OlapViewer : UserControl
	{
		private struct CubeView
		{
			public string Type;
			public int Rows;
			public bool Sorted;
			public bool Pivoted;
		}

		private readonly TextBox m_Views = NewText();
		private readonly TextBox m_Panes = NewText();
		private readonly List<string> m_PanesShown = new List<string>();
		private readonly List<string> m_Bookmarks = new List<string>();
		private readonly Stack<KeyValuePair<int, CubeView[]>> m_Back = new Stack<KeyValuePair<int, CubeView[]>>();
		private readonly Stack<KeyValuePair<int, CubeView[]>> m_Forward = new Stack<KeyValuePair<int, CubeView[]>>();
		private List<CubeView> m_List = new List<CubeView> { new CubeView { Type = "Table" } };
		private int m_Current;
		private string m_Name = string.Empty;
		private DataTable m_Data = new DataTable();
		private string[] m_Dimensions = new string[0];
		private string[] m_Measures = new string[0];

		/// <summary>Creates the viewer with one table view, synchronized and tabbed.</summary>
		public OlapViewer()
		{
			m_Panes.Dock = DockStyle.Right;
			m_Panes.Width = 280;
			m_Panes.Visible = false;
			Controls.Add(m_Views);
			Controls.Add(m_Panes);
			Synchronized = true;
		}

		/// <summary>Whether sorting, pivoting and drilling act on all the views.</summary>
		public bool Synchronized { get; private set; }

		/// <summary>Whether all the views are shown together rather than only the current one.</summary>
		public bool Tiled { get; private set; }

		/// <summary>The kind of the current view ("Table", "Bar Chart", ...).</summary>
		public string ViewType
		{
			get { return m_List[m_Current].Type; }
		}

		/// <summary>Whether the current view's rows are sorted by the first measure (largest first).</summary>
		public bool Sorted
		{
			get { return m_List[m_Current].Sorted; }
		}

		/// <summary>Whether the current view shows the measures as rows and the dimension's members as columns.</summary>
		public bool Pivoted
		{
			get { return m_List[m_Current].Pivoted; }
		}

		/// <summary>Whether there is a state to go back to.</summary>
		public bool CanGoBack
		{
			get { return m_Back.Count > 0; }
		}

		/// <summary>Whether there is a state to go forward to.</summary>
		public bool CanGoForward
		{
			get { return m_Forward.Count > 0; }
		}

		/// <summary>The current view as it is shown.</summary>
		public string ViewText
		{
			get { return Render(m_List[m_Current]); }
		}

		/// <summary>Whether the pane of that title is shown.</summary>
		public bool IsPaneShown(string pane)
		{
			return m_PanesShown.Contains(pane);
		}

		/// <summary>Shows the cube of that name computed from its data set (all values as text).</summary>
		public void SetCube(string name, DataTable data)
		{
			m_Name = name;
			m_Data = data;
			DataColumn[] columns = data.Columns.Cast<DataColumn>().ToArray();
			m_Measures = columns.Where(IsNumeric).Select(c => c.ColumnName).ToArray();
			m_Dimensions = columns.Where(c => !IsNumeric(c)).Select(c => c.ColumnName).ToArray();
			Display();
		}

		/// <summary>Makes the view of that kind current, adding it when there is none.</summary>
		public void ShowView(string type)
		{
			Remember();
			CubeView view = m_List[m_Current];
			m_Current = m_List.FindIndex(v => v.Type == type);
			if (m_Current < 0)
			{
				view.Type = type;
				m_List.Add(view);
				m_Current = m_List.Count - 1;
			}
			Display();
		}

		/// <summary>Sorts the rows by the first measure, or shows them unsorted again.</summary>
		public void Sort()
		{
			Change(v => { v.Sorted = !v.Sorted; return v; });
		}

		/// <summary>Swaps the rows and the columns.</summary>
		public void Pivot()
		{
			Change(v => { v.Pivoted = !v.Pivoted; return v; });
		}

		/// <summary>Takes the next (1) or the previous (-1) dimension as the rows.</summary>
		public void Drill(int step)
		{
			int count = Math.Max(1, m_Dimensions.Length);
			Change(v => { v.Rows = (v.Rows + step + count) % count; return v; });
		}

		/// <summary>Desynchronizes the views, or synchronizes them all with the current one.</summary>
		public void ToggleSynchronized()
		{
			Synchronized = !Synchronized;
			Change(v => v);
		}

		/// <summary>Shows all the views together, or only the current one.</summary>
		public void ToggleTiled()
		{
			Tiled = !Tiled;
			Display();
		}

		/// <summary>Shows or hides the pane of that title.</summary>
		public void TogglePane(string pane)
		{
			if (!m_PanesShown.Remove(pane))
			{
				m_PanesShown.Add(pane);
			}
			Display();
		}

		/// <summary>Keeps the current view's layout in the bookmarks and shows them.</summary>
		public void AddBookmark()
		{
			m_Bookmarks.Add(Title(m_List[m_Current]));
			m_PanesShown.Remove("Bookmarks");
			TogglePane("Bookmarks");
		}

		/// <summary>Shows the views as they were before the last change.</summary>
		public void GoBack()
		{
			m_Forward.Push(State);
			Restore(m_Back.Pop());
		}

		/// <summary>Shows the views as they were before the last Back.</summary>
		public void GoForward()
		{
			m_Back.Push(State);
			Restore(m_Forward.Pop());
		}

		private static TextBox NewText()
		{
			return new TextBox { Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both, BackColor = SystemColors.Window, Font = new Font(FontFamily.GenericMonospace, 9f), Dock = DockStyle.Fill };
		}

		private bool IsNumeric(DataColumn column)
		{
			double value;
			IEnumerable<string> values = m_Data.Rows.Cast<DataRow>().Select(r => r[column].ToString()).Where(s => s.Length > 0);
			return values.Any() && values.All(s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value));
		}

		private KeyValuePair<int, CubeView[]> State
		{
			get { return new KeyValuePair<int, CubeView[]>(m_Current, m_List.ToArray()); }
		}

		private void Remember()
		{
			m_Back.Push(State);
			m_Forward.Clear();
		}

		private void Restore(KeyValuePair<int, CubeView[]> state)
		{
			m_Current = state.Key;
			m_List = state.Value.ToList();
			Display();
		}

		private void Change(Func<CubeView, CubeView> change)
		{
			Remember();
			CubeView current = change(m_List[m_Current]);
			for (int i = 0; i < m_List.Count; i++)
			{
				if (i == m_Current || Synchronized)
				{
					m_List[i] = new CubeView { Type = m_List[i].Type, Rows = current.Rows, Sorted = current.Sorted, Pivoted = current.Pivoted };
				}
			}
			Display();
		}

		private void Display()
		{
			m_Views.Text = string.Join(Environment.NewLine + Environment.NewLine, (Tiled ? m_List : m_List.Skip(m_Current).Take(1)).Select(Render));
			m_Panes.Text = string.Join(Environment.NewLine + Environment.NewLine, m_PanesShown.Select(p => p + Environment.NewLine + Pane(p)));
			m_Panes.Visible = m_PanesShown.Count > 0;
		}

		private string RowDimension(CubeView view)
		{
			return m_Dimensions.Length == 0 ? "All" : m_Dimensions[view.Rows % m_Dimensions.Length];
		}

		private string Title(CubeView view)
		{
			return string.Format("{0}: {1} by {2}{3}{4}", view.Type, string.Join(", ", m_Measures), RowDimension(view),
				view.Sorted ? ", sorted" : string.Empty, view.Pivoted ? ", pivoted" : string.Empty);
		}

		private string Pane(string pane)
		{
			CubeView view = m_List[m_Current];
			string rows = RowDimension(view), columns = "Measures (" + string.Join(", ", m_Measures) + ")";
			switch (pane)
			{
				case "View Options":
					return string.Format("View: {0}\r\nSynchronized: {1}\r\nTiled: {2}\r\nSorted: {3}\r\nPivoted: {4}", view.Type, Synchronized, Tiled, view.Sorted, view.Pivoted);
				case "Data Dimensions":
					return "Dimensions: " + string.Join(", ", m_Dimensions) + "\r\nMeasures: " + string.Join(", ", m_Measures);
				case "Bookmarks":
					return m_Bookmarks.Count == 0 ? "No bookmarks." : string.Join("\r\n", m_Bookmarks);
				case "View Editor":
					return view.Pivoted ? "Rows: " + columns + "\r\nColumns: " + rows : "Rows: " + rows + "\r\nColumns: " + columns;
				case "MDX Editor":
					string measures = "{" + string.Join(", ", m_Measures.Select(m => "[Measures].[" + m + "]")) + "}";
					string members = view.Sorted && m_Measures.Length > 0 ? "ORDER([" + rows + "].Members, [Measures].[" + m_Measures[0] + "], BDESC)" : "[" + rows + "].Members";
					return string.Format("SELECT {0} ON {2}, {1} ON {3} FROM [{4}]", measures, members, view.Pivoted ? "ROWS" : "COLUMNS", view.Pivoted ? "COLUMNS" : "ROWS", m_Name);
				default:
					return "None defined.";
			}
		}

		private string Render(CubeView view)
		{
			string rows = RowDimension(view);
			List<string> keys = new List<string>();
			Dictionary<string, double[]> sums = new Dictionary<string, double[]>();
			foreach (DataRow row in m_Data.Rows)
			{
				string key = m_Dimensions.Length == 0 ? "All" : row[rows].ToString();
				if (!sums.ContainsKey(key))
				{
					keys.Add(key);
					sums[key] = new double[m_Measures.Length];
				}
				for (int i = 0; i < m_Measures.Length; i++)
				{
					string value = row[m_Measures[i]].ToString();
					sums[key][i] += value.Length == 0 ? 0 : double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
				}
			}
			if (view.Sorted && m_Measures.Length > 0)
			{
				keys = keys.OrderByDescending(k => sums[k][0]).ToList();
			}
			List<string[]> grid = new List<string[]> { new[] { rows }.Concat(m_Measures).ToArray() };
			grid.AddRange(keys.Select(k => new[] { k }.Concat(sums[k].Select(v => v.ToString(CultureInfo.InvariantCulture))).ToArray()));
			if (view.Pivoted)
			{
				grid = Enumerable.Range(0, grid[0].Length).Select(c => grid.Select(r => r[c]).ToArray()).ToList();
			}
			StringBuilder text = new StringBuilder(Title(view)).AppendLine();
			int[] widths = Enumerable.Range(0, grid[0].Length).Select(c => grid.Max(r => r[c].Length) + 2).ToArray();
			double max = grid.Skip(1).SelectMany(r => r.Skip(1)).Select(v => Math.Abs(double.Parse(v, CultureInfo.InvariantCulture))).DefaultIfEmpty(0).Max();
			// A chart's bars are named by the row, and by the column too where a row holds several values.
			bool several = grid[0].Length > 2;
			int labelWidth = several ? widths[0] + widths.Skip(1).Max() : widths[0];
			foreach (string[] cells in view.Type == "Table" ? grid : grid.Skip(1))
			{
				if (view.Type == "Table")
				{
					text.AppendLine(string.Concat(cells.Select((c, i) => i == 0 ? c.PadRight(widths[i]) : c.PadLeft(widths[i]))));
				}
				else
				{
					for (int i = 1; i < cells.Length; i++)
					{
						string label = several ? cells[0].PadRight(widths[0]) + grid[0][i] : cells[0];
						double value = double.Parse(cells[i], CultureInfo.InvariantCulture);
						text.AppendLine(label.PadRight(labelWidth) + new string('#', max == 0 ? 0 : (int)Math.Round(40 * Math.Abs(value) / max)) + " " + cells[i]);
					}
				}
			}
			return text.ToString();
		}
	}
}
