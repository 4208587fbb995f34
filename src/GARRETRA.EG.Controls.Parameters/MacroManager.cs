using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements;
using GARRETRA.Shared.Parameters;

namespace GARRETRA.EG.Controls.Parameters
{
	/// <summary>
	/// The prompt manager: lists the project's parameters (macro variables) and adds, changes and
	/// deletes them. A default value can be picked from values loaded from data (GetValuesMethod, one
	/// menu entry per load option) or be a data set chosen with the browse callback.
	/// </summary>
	public class MacroManager : Form
	{
		private static readonly Regex NameRule = new Regex(@"^[A-Za-z_][A-Za-z0-9_]{0,31}$");

		private readonly ProjectParameters m_Parameters;
		private readonly bool m_ShowColumnLabels;
		private readonly BrowseForDataSource m_BrowseForData;
		private readonly ListView m_List = new ListView();
		private readonly TextBox m_Name = new TextBox();
		private readonly TextBox m_Prompt = new TextBox();
		private readonly ComboBox m_Default = new ComboBox();
		private readonly CheckBox m_Include = new CheckBox();
		private readonly Button m_Load = new Button();
		private readonly ContextMenuStrip m_LoadMenu = new ContextMenuStrip();

		/// <summary>
		/// Creates the manager over the project's parameters.
		/// </summary>
		/// <param name="parameters">The project's parameters, changed in place.</param>
		/// <param name="showColumnLabels">True to offer data columns by label rather than by name.</param>
		/// <param name="browseForData">Chooses a data set for a default value (may be null).</param>
		public MacroManager(ProjectParameters parameters, bool showColumnLabels, BrowseForDataSource browseForData)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			this.m_Parameters = parameters;
			this.m_ShowColumnLabels = showColumnLabels;
			this.m_BrowseForData = browseForData;

			this.Text = "Prompt Manager";
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(560, 400);

			this.m_List.View = View.Details;
			this.m_List.FullRowSelect = true;
			this.m_List.HideSelection = false;
			this.m_List.MultiSelect = false;
			this.m_List.Bounds = new Rectangle(12, 12, 536, 170);
			this.m_List.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
			this.m_List.Columns.Add("Name", 130);
			this.m_List.Columns.Add("Prompt", 220);
			this.m_List.Columns.Add("Default value", 170);
			this.m_List.SelectedIndexChanged += (s, e) => this.ShowSelected();

			Control[] fields = { this.m_Name, this.m_Prompt, this.m_Default };
			string[] labels = { "&Name:", "&Prompt:", "&Default value:" };
			for (int i = 0; i < fields.Length; i++)
			{
				this.Controls.Add(new Label { Text = labels[i], AutoSize = true, Location = new Point(12, 199 + i * 30), Anchor = AnchorStyles.Bottom | AnchorStyles.Left });
				fields[i].Bounds = new Rectangle(110, 196 + i * 30, i == 2 ? 220 : 438, 22);
				fields[i].Anchor = AnchorStyles.Bottom | AnchorStyles.Left | (i == 2 ? 0 : AnchorStyles.Right);
			}
			this.m_Load.Text = "&Load Values";
			this.m_Load.Bounds = new Rectangle(336, 255, 100, 24);
			this.m_Load.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.m_Load.Enabled = false;
			this.m_Load.Click += (s, e) => this.m_LoadMenu.Show(this.m_Load, 0, this.m_Load.Height);
			Button browse = NewButton("&Browse Data...", new Point(442, 255), (s, e) => this.BrowseData());
			browse.Width = 106;
			browse.Enabled = browseForData != null;
			this.m_Include.Text = "&Include in stored processes made from code that uses it";
			this.m_Include.AutoSize = true;
			this.m_Include.Location = new Point(110, 286);
			this.m_Include.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

			Button close = NewButton("Close", new Point(473, 364), null);
			close.DialogResult = DialogResult.Cancel;
			close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.CancelButton = close;
			this.Controls.AddRange(new Control[]
			{
				this.m_List, this.m_Name, this.m_Prompt, this.m_Default, this.m_Load, browse, this.m_Include, close,
				NewButton("&New", new Point(110, 320), (s, e) => this.ClearFields()),
				NewButton("&Save", new Point(191, 320), (s, e) => this.SaveFields()),
				NewButton("De&lete", new Point(272, 320), (s, e) => this.DeleteSelected())
			});
			this.FillList(null);
		}

		/// <summary>
		/// Loads the data of a source the user chooses; a column of it gives the default value's choices.
		/// </summary>
		public GetValuesCallback GetValuesMethod { get; set; }

		/// <summary>
		/// Offers a source to load values from (an entry of the Load Values menu).
		/// </summary>
		public void AddLoadOption(GetValuesOption option)
		{
			if (option == null)
				throw new ArgumentNullException("option");
			ToolStripItem item = this.m_LoadMenu.Items.Add(option.Text, option.Icon == null ? null : option.Icon.ToBitmap());
			item.Click += (s, e) => this.LoadValues(option.OptionType);
			this.m_Load.Enabled = true;
		}

		#region Parameters

		/// <summary>
		/// Checks a parameter name: a macro variable name (a letter or underscore, then letters, digits
		/// or underscores, 32 at most) not used by another parameter. Returns the problem, or null.
		/// </summary>
		internal string CheckName(string name, ParameterWrapper replacing)
		{
			if (!NameRule.IsMatch(name ?? string.Empty))
				return string.Format("'{0}' is not a valid name: use up to 32 letters, digits or underscores, starting with a letter or an underscore.", name);
			ParameterWrapper existing = this.m_Parameters.Parameter(name);
			if (existing != null && existing != replacing)
				return string.Format("A prompt named '{0}' already exists.", name);
			return null;
		}

		/// <summary>
		/// Adds a parameter, or puts it in the place of the one it replaces (keeping its position).
		/// </summary>
		/// <exception cref="ArgumentException">The name is not valid or is taken.</exception>
		internal ParameterWrapper Save(ParameterWrapper replacing, string name, string prompt, string defaultValue, bool include)
		{
			string problem = this.CheckName(name, replacing);
			if (problem != null)
				throw new ArgumentException(problem, "name");
			ParameterWrapper parameter = new ParameterWrapper(name, prompt, defaultValue);
			parameter.AutomaticallyIncludeInStoredProcess = include;
			List<ParameterWrapper> list = this.m_Parameters.ParametersCollection;
			int index = replacing == null ? -1 : list.IndexOf(replacing);
			if (index >= 0)
				list[index] = parameter;
			else
				list.Add(parameter);
			return parameter;
		}

		/// <summary>
		/// The distinct non-empty values of a column, in the order they first appear.
		/// </summary>
		internal static List<string> DistinctValues(DataTable table, DataColumn column)
		{
			List<string> values = new List<string>();
			HashSet<string> seen = new HashSet<string>();
			foreach (DataRow row in table.Rows)
			{
				string value = Convert.ToString(row[column]).Trim();
				if (value.Length > 0 && seen.Add(value))
					values.Add(value);
			}
			return values;
		}

		#endregion

		#region Form

		private static Button NewButton(string text, Point location, EventHandler click)
		{
			Button button = new Button { Text = text, Location = location, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
			if (click != null)
				button.Click += click;
			return button;
		}

		private ParameterWrapper Selected
		{
			get { return this.m_List.SelectedItems.Count == 1 ? (ParameterWrapper)this.m_List.SelectedItems[0].Tag : null; }
		}

		private void FillList(ParameterWrapper select)
		{
			this.m_List.Items.Clear();
			foreach (ParameterWrapper parameter in this.m_Parameters.ParametersCollection)
			{
				ListViewItem item = this.m_List.Items.Add(new ListViewItem(new[] { parameter.Name, parameter.Prompt, parameter.DefaultValue }));
				item.Tag = parameter;
				item.Selected = parameter == select;
			}
			if (select == null)
				this.ClearFields();
		}

		private void ShowSelected()
		{
			ParameterWrapper parameter = this.Selected;
			if (parameter != null)
			{
				this.m_Name.Text = parameter.Name;
				this.m_Prompt.Text = parameter.Prompt;
				this.m_Default.Items.Clear();
				this.m_Default.Text = parameter.DefaultValue;
				this.m_Include.Checked = parameter.AutomaticallyIncludeInStoredProcess;
			}
		}

		private void ClearFields()
		{
			this.m_List.SelectedItems.Clear();
			this.m_Name.Text = this.m_Prompt.Text = this.m_Default.Text = string.Empty;
			this.m_Default.Items.Clear();
			this.m_Include.Checked = false;
			this.m_Name.Focus();
		}

		private void SaveFields()
		{
			try
			{
				this.FillList(this.Save(this.Selected, this.m_Name.Text.Trim(), this.m_Prompt.Text.Trim(), this.m_Default.Text, this.m_Include.Checked));
			}
			catch (ArgumentException ex)
			{
				MessageBox.Show(this, ex.Message.Split('\r', '\n')[0], this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void DeleteSelected()
		{
			ParameterWrapper parameter = this.Selected;
			if (parameter != null && MessageBox.Show(this, string.Format("Delete the prompt '{0}'?", parameter.Name), this.Text,
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				this.m_Parameters.ParametersCollection.Remove(parameter);
				this.FillList(null);
			}
		}

		private void LoadValues(LoadValueOptionType source)
		{
			DataTable table = this.GetValuesMethod == null ? null : this.GetValuesMethod(this, source);
			if (table == null || table.Columns.Count == 0)
				return;
			if (table.Columns.Count == 1)
			{
				this.ShowChoices(table, table.Columns[0]);
				return;
			}
			ContextMenuStrip columns = new ContextMenuStrip();
			foreach (DataColumn column in table.Columns)
			{
				DataColumn chosen = column;
				string text = this.m_ShowColumnLabels && !string.IsNullOrEmpty(column.Caption) ? column.Caption : column.ColumnName;
				columns.Items.Add(text, null, (s, e) => this.ShowChoices(table, chosen));
			}
			columns.Show(this.m_Default, 0, this.m_Default.Height);
		}

		private void ShowChoices(DataTable table, DataColumn column)
		{
			this.m_Default.Items.Clear();
			foreach (string value in DistinctValues(table, column))
				this.m_Default.Items.Add(value);
			if (this.m_Default.Items.Count > 0)
				this.m_Default.DroppedDown = true;
		}

		private void BrowseData()
		{
			string server, libref, dataset, sbip, label;
			if (this.m_BrowseForData(this, "Select a Data Set", "MacroManager", out server, out libref, out dataset, out sbip, out label))
				this.m_Default.Text = string.IsNullOrEmpty(libref) ? dataset : libref + "." + dataset;
		}

		#endregion
	}
}
