/*
 * Collects where a new data set goes (server, library, name) and its columns. The constructor
 * builds the layout and fills the server list from a Broker, and picking a server runs
 * FillLibraries to refill the library list. The OK button runs OnOK, which gathers the non-empty
 * grid rows and checks them with Validate and the chosen library. Only when every check passes
 * does it set SaveAsPath and ColumnInfo and close with OK, so callers should read those properties
 * only after ShowWizard returns OK.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.SDS.Model;
using GARRETRA.EG.Utilities;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;

namespace GARRETRA.EG.DataAccess
{
	/// <summary>
	/// Asks where a new data set goes (server, library, name) and which columns it has.
	/// </summary>
	public class NewDataWizard : Form
	{
		private const string Character = "Character";
		private const string Numeric = "Numeric";
		private readonly ComboBox m_Server = new ComboBox();
		private readonly ComboBox m_Library = new ComboBox();
		private readonly TextBox m_Name = new TextBox();
		private readonly DataGridView m_Columns = new DataGridView();
		/// <summary>
		/// The library FillLibraries prefers when none is selected yet, as on the first fill after
		/// a server is chosen.
		/// </summary>
		private readonly string m_InitialLibrary;
		private SaveAsPath m_SaveAsPath;
		private DataColumn[] m_ColumnInfo;

		/// <summary>
		/// Creates the wizard proposing the server, library and name.
		/// </summary>
		public NewDataWizard(string server, string library, Icon icon, string name)
		{
			Text = "New Data";
			if (icon != null)
			{
				Icon = icon;
			}
			FormBorderStyle = FormBorderStyle.Sizable;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;
			Size = new Size(440, 420);
			m_InitialLibrary = library;

			TableLayoutPanel top = new TableLayoutPanel();
			top.ColumnCount = 2;
			top.Dock = DockStyle.Top;
			top.AutoSize = true;
			top.Padding = new Padding(6);
			AddField(top, "&Server:", m_Server);
			AddField(top, "&Library:", m_Library);
			AddField(top, "&Name:", m_Name);
			m_Server.DropDownStyle = ComboBoxStyle.DropDownList;
			m_Library.DropDownStyle = ComboBoxStyle.DropDownList;
			// The proposed name is normalised so it passes Validate unchanged: for example "my
			// data" becomes "my_data", "3x" becomes "_3x", and a null name becomes "_".
			m_Name.Text = DataSourceManager.MakeValidName(name);

			m_Columns.Dock = DockStyle.Fill;
			m_Columns.AllowUserToAddRows = true;
			m_Columns.Columns.Add("ColumnName", "Column name");
			DataGridViewComboBoxColumn type = new DataGridViewComboBoxColumn();
			type.Name = "ColumnType";
			type.HeaderText = "Type";
			type.Items.AddRange(Character, Numeric);
			m_Columns.Columns.Add(type);
			m_Columns.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			// Rows the user adds start with Character in the Type cell, so the cell never shows
			// blank.
			m_Columns.DefaultValuesNeeded += delegate(object sender, DataGridViewRowEventArgs e) { e.Row.Cells[1].Value = Character; };
			// A seeded column means the grid already meets Validate's rule of one column at least.
			m_Columns.Rows.Add("A", Character);

			Button ok = new Button();
			ok.Text = "OK";
			// Unlike Cancel, OK has no DialogResult of its own, so the form closes only when OnOK
			// sets one after validation succeeds.
			ok.Click += OnOK;
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.FlowDirection = FlowDirection.RightToLeft;
			buttons.Dock = DockStyle.Bottom;
			buttons.Height = 34;
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);

			Controls.Add(m_Columns);
			Controls.Add(top);
			Controls.Add(buttons);
			AcceptButton = ok;
			CancelButton = cancel;

			// The handler is attached before the servers are added, so the selection made below
			// fills the library list. With no servers, the library list stays empty and OnOK
			// reports that a server and library must be chosen.
			m_Server.SelectedIndexChanged += delegate { FillLibraries(); };
			foreach (Base item in new Broker().Root.Servers)
			{
				m_Server.Items.Add(item.Name);
			}
			m_Server.SelectedItem = server;
			if (m_Server.SelectedIndex < 0 && m_Server.Items.Count > 0)
			{
				m_Server.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Where the new data set goes (the library and the name); set when the user confirmed.
		/// </summary>
		public SaveAsPath SaveAsPath
		{
			get { return m_SaveAsPath; }
		}

		/// <summary>
		/// The columns of the new data set (character columns are strings, numeric ones doubles);
		/// set when the user confirmed.
		/// </summary>
		public DataColumn[] ColumnInfo
		{
			get { return m_ColumnInfo; }
		}

		/// <summary>
		/// Shows the wizard.
		/// </summary>
		public DialogResult ShowWizard(IWin32Window owner)
		{
			return ShowDialog(owner);
		}

		internal TextBox NameBox
		{
			get { return m_Name; }
		}

		internal DataGridView ColumnGrid
		{
			get { return m_Columns; }
		}

		/// <summary>
		/// Why the name and columns cannot make a data set, or null when they can: the name
		/// and each column name must be valid names, column names unique, and one column at least.
		/// </summary>
		internal static string Validate(string name, IList<string> columnNames)
		{
			// The name must already equal its valid form. So "my data" fails, and so does a name
			// over 32 characters, because MakeValidName would cut it.
			if (string.IsNullOrEmpty(name) || DataSourceManager.MakeValidName(name) != name)
			{
				return string.Format("'{0}' is not a valid data set name: use letters, digits and underscores (at most 32), not starting with a digit.", name);
			}
			if (columnNames.Count == 0)
			{
				return "The data set needs one column at least.";
			}
			// Column names are compared ignoring case, so "Age" and "age" count as the same name.
			HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (string column in columnNames)
			{
				if (DataSourceManager.MakeValidName(column) != column)
				{
					return string.Format("'{0}' is not a valid column name.", column);
				}
				if (!seen.Add(column))
				{
					return string.Format("The column name '{0}' is used twice.", column);
				}
			}
			return null;
		}

		private void OnOK(object sender, EventArgs e)
		{
			// Commits the cell being edited, so text still in an open editor is read below and not
			// lost.
			m_Columns.EndEdit();
			List<string> names = new List<string>();
			List<DataColumn> columns = new List<DataColumn>();
			foreach (DataGridViewRow row in m_Columns.Rows)
			{
				// A null cell converts to an empty string, so blank rows are skipped along with
				// the grid's placeholder new row.
				string column = Convert.ToString(row.Cells[0].Value).Trim();
				if (row.IsNewRow || column.Length == 0)
				{
					continue;
				}
				names.Add(column);
				// Any type other than Numeric, including a null cell, gives a string column.
				columns.Add(new DataColumn(column, Numeric.Equals(row.Cells[1].Value) ? typeof(double) : typeof(string)));
			}

			string name = m_Name.Text.Trim();
			string error = Validate(name, names);
			Library library = null;
			// The library is checked only after the name and columns pass, so input errors are
			// reported first.
			if (error == null)
			{
				library = SelectedLibrary();
				if (library == null)
				{
					error = "Choose a server and a library.";
				}
			}
			if (error != null)
			{
				EGMessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			m_SaveAsPath = new SaveAsPath(library, name);
			m_ColumnInfo = columns.ToArray();
			DialogResult = DialogResult.OK;
		}

		private Library SelectedLibrary()
		{
			Collection servers = new Broker().Root.Servers;
			string server = m_Server.SelectedItem as string;
			string libref = m_Library.SelectedItem as string;
			if (server == null || libref == null || !servers.Contains(server))
			{
				return null;
			}
			return ((Server)servers[server]).Libraries[libref] as Library;
		}

		private void FillLibraries()
		{
			// Read before Items.Clear resets the selection. The same library name is then kept on
			// the new server if it exists there, else the first library is chosen, else none (-1).
			string previous = m_Library.SelectedItem as string ?? m_InitialLibrary;
			m_Library.Items.Clear();
			Collection servers = new Broker().Root.Servers;
			string server = m_Server.SelectedItem as string;
			if (server != null && servers.Contains(server))
			{
				foreach (Base library in ((Server)servers[server]).Libraries)
				{
					m_Library.Items.Add(library.Name);
				}
			}
			int index = previous == null ? -1 : m_Library.FindStringExact(previous);
			m_Library.SelectedIndex = index >= 0 ? index : (m_Library.Items.Count > 0 ? 0 : -1);
		}

		private static void AddField(TableLayoutPanel table, string label, Control control)
		{
			Label caption = new Label();
			caption.Text = label;
			caption.AutoSize = true;
			caption.Anchor = AnchorStyles.Left;
			// Each call adds one caption and one control, which fill one row of the two-column
			// panel.
			control.Width = 260;
			table.Controls.Add(caption);
			table.Controls.Add(control);
		}
	}
}
