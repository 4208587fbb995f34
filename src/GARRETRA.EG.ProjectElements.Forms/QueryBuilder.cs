using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GARRETRA.EG.Controls.Parameters;
using GARRETRA.EG.Options;

namespace GARRETRA.EG.ProjectElements.Forms
{
	/// <summary>
	/// Builds the SQL query of a query task: its tables (several when joins are allowed), the columns, a filter,
	/// a sort order and the output table. OK keeps the query; Run keeps it and asks to run it now.
	/// </summary>
	public class QueryBuilder : Form
	{
		/// <summary>
		/// Reads back the SQL that Apply writes, so an existing query reopens with its fields
		/// filled. The FROM part is not captured because the tables come from the query's input
		/// data. Each group ends at the first " WHERE ", " ORDER BY " or ";" that lets the whole
		/// pattern match.
		/// </summary>
		private static readonly Regex s_Sql = new Regex(@"CREATE TABLE (?<out>\S+) AS SELECT (?<cols>.*?) FROM .*?(?: WHERE (?<where>.*?))?(?: ORDER BY (?<order>.*?))?;",
			RegexOptions.IgnoreCase | RegexOptions.Singleline);
		/// <summary>
		/// Takes LIBRARY.TABLE, where each part starts with a letter or underscore: a library of 1
		/// to 8 characters and a table of 1 to 32. For example, "WORK.QUERY_Sales" matches and
		/// "WORK.1A" does not.
		/// </summary>
		private static readonly Regex s_OutputTable = new Regex(@"^[A-Za-z_]\w{0,7}\.[A-Za-z_]\w{0,31}$");

		private readonly Query m_Query;
		private readonly TextBox m_Name = new TextBox();
		private readonly ElementListPicker m_Tables = new ElementListPicker("Tables of the project:", "Tables of the query:");
		private readonly TextBox m_Columns = new TextBox { Text = "*" };
		private readonly TextBox m_Filter = new TextBox();
		private readonly TextBox m_Sort = new TextBox();
		private readonly TextBox m_Output = new TextBox();

		/// <summary>Creates the query builder on <paramref name="query"/>.</summary>
		public QueryBuilder(Query query, EGOptions options)
		{
			if (query == null)
			{
				throw new ArgumentNullException("query");
			}
			m_Query = query;
			DialogLayout.InitDialog(this, "Query Builder", 620, 460);
			TableLayoutPanel grid = DialogLayout.AddGrid(this);
			DialogLayout.AddRow(grid, "Query &name:", m_Name, false).Text = query.Label;
			DialogLayout.AddRow(grid, null, m_Tables, true);
			DialogLayout.AddRow(grid, "&Columns:", m_Columns, false);
			DialogLayout.AddRow(grid, "&Filter (WHERE):", m_Filter, false);
			DialogLayout.AddRow(grid, "&Sort (ORDER BY):", m_Sort, false);
			// Non-word characters become underscores, so a label of "Sales by region" gives
			// "QUERY_Sales_by_region". The name is cut to 32 characters so it fits the table part
			// of s_OutputTable.
			string member = "QUERY_" + Regex.Replace(query.Label, @"\W", "_");
			DialogLayout.AddRow(grid, "&Output table:", m_Output, false).Text = "WORK." + member.Substring(0, Math.Min(32, member.Length));
			// Runs after the defaults are set, so that a parsed query overrides them. When
			// SubmitString does not match, the defaults stay.
			Match sql = s_Sql.Match(query.SubmitString);
			if (sql.Success)
			{
				m_Output.Text = sql.Groups["out"].Value;
				m_Columns.Text = sql.Groups["cols"].Value;
				m_Filter.Text = sql.Groups["where"].Value;
				m_Sort.Text = sql.Groups["order"].Value;
			}

			FlowLayoutPanel buttons = DialogLayout.AddButtonRow(this);
			CancelButton = DialogLayout.AddButton(buttons, "Cancel", DialogResult.Cancel);
			// OK and Run use DialogResult.None so the dialog stays open until Finish has validated
			// the input; Finish sets DialogResult itself.
			DialogLayout.AddButton(buttons, "OK", DialogResult.None).Click += delegate { Finish(false); };
			Button run = DialogLayout.AddButton(buttons, "&Run", DialogResult.None);
			run.Click += delegate { Finish(true); };
			// Enter runs the query.
			AcceptButton = run;
			DialogLayout.AddButton(buttons, "&Prompts...", DialogResult.None).Click += delegate
			{
				if (ShowMacroManagerCallback != null)
				{
					ShowMacroManagerCallback(this, LoadValueOptionType.File | LoadValueOptionType.Server | LoadValueOptionType.Project);
				}
			};
			DialogLayout.AddButton(buttons, "Op&tions...", DialogResult.None).Click += delegate
			{
				if (ShowOptionsCallback != null)
				{
					ShowOptionsCallback(this, EventArgs.Empty);
				}
			};
		}

		/// <summary>Asked before the dialog closes to run the query (e.g. whether its results may be replaced).</summary>
		public CanICloseNow CanICloseNowCallback { get; set; }

		/// <summary>Shows the application's options (the Options button).</summary>
		public ShowOptions ShowOptionsCallback { get; set; }

		/// <summary>Shows the prompt manager (the Prompts button).</summary>
		public ShowMacroManager ShowMacroManagerCallback { get; set; }

		/// <summary>Whether the query may take tables other than the one it was made on.</summary>
		public bool AllowJoinTables { get; set; } = true;

		/// <summary>Whether the user may name the output table.</summary>
		public bool AllowModifyOutputData { get; set; } = true;

		/// <summary>The name the user gave the query.</summary>
		public string NewQueryLabel
		{
			// A blank name keeps the current label.
			get { return m_Name.Text.Trim().Length > 0 ? m_Name.Text.Trim() : m_Query.Label; }
		}

		/// <summary>True when the dialog was closed with Run.</summary>
		public bool RunNow { get; private set; }

		/// <summary>The lists of tables.</summary>
		internal ElementListPicker Tables
		{
			get { return m_Tables; }
		}

		/// <summary>Fills the tables once the permissions are known.</summary>
		protected override void OnLoad(EventArgs e)
		{
			// Runs on load rather than in the constructor, because AllowJoinTables and
			// AllowModifyOutputData are set after construction.
			FillTables();
			base.OnLoad(e);
		}

		/// <summary>Offers the query's own tables, and the project's data when joins are allowed.</summary>
		internal void FillTables()
		{
			List<Element> available = new List<Element>();
			List<string> chosen = new List<string>();
			foreach (ITaskInput input in m_Query.InputData)
			{
				available.Add((Element)input);
				chosen.Add(input.ID);
			}
			if (AllowJoinTables && m_Query.Project != null)
			{
				foreach (ITaskInput input in m_Query.Project.GetAvailableInput())
				{
					// Leaves out tables the query already has, so none is listed twice, and offers
					// only data that can be input.
					if (!chosen.Contains(input.ID) && input is GARRETRA.Shared.ICanBeInputData)
					{
						available.Add((Element)input);
					}
				}
			}
			// Clears both lists so that calling this again does not duplicate items.
			m_Tables.Available.Items.Clear();
			m_Tables.Chosen.Items.Clear();
			m_Tables.Fill(available, chosen, null);
			m_Output.ReadOnly = !AllowModifyOutputData;
		}

		private void Finish(bool run)
		{
			string error = Apply();
			if (error != null)
			{
				MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// Apply has already written the query by this point, so a refusal here leaves it
			// changed while the dialog stays open.
			if (run && CanICloseNowCallback != null && !CanICloseNowCallback(m_Query, this))
			{
				return;
			}
			RunNow = run;
			DialogResult = DialogResult.OK;
		}

		/// <summary>Writes the tables and the SQL into the query; returns what is wrong, or null.</summary>
		internal string Apply()
		{
			List<string> tables = new List<string>();
			List<Element> chosen = new List<Element>();
			foreach (Element element in m_Tables.Chosen.Items)
			{
				chosen.Add(element);
				// Tables get aliases t1, t2, ... only when there are several, and the number is
				// the 1-based position. For example, two tables give "A t1, B t2", while one table
				// is written unaliased.
				tables.Add(GeneratedCodeTask.TableName((ITaskInput)element) + (m_Tables.Chosen.Items.Count > 1 ? " t" + chosen.Count : string.Empty));
			}
			if (tables.Count == 0 || m_Columns.Text.Trim().Length == 0)
			{
				return "Choose at least one table and the columns of the query.";
			}
			if (!s_OutputTable.IsMatch(m_Output.Text.Trim()))
			{
				return "Name the output table as LIBRARY.TABLE.";
			}
			// Inputs change only after both checks pass, so a rejected Apply leaves the query
			// untouched.
			GeneratedCodeTask.SetInputs(m_Query, chosen);
			string sql = string.Format("CREATE TABLE {0} AS SELECT {1} FROM {2}", m_Output.Text.Trim(), m_Columns.Text.Trim(), string.Join(", ", tables));
			if (m_Filter.Text.Trim().Length > 0)
			{
				sql += " WHERE " + m_Filter.Text.Trim();
			}
			if (m_Sort.Text.Trim().Length > 0)
			{
				sql += " ORDER BY " + m_Sort.Text.Trim();
			}
			// Wraps the statement in PROC SQL; ... QUIT; in the shape s_Sql expects, so reopening
			// the dialog recovers the fields.
			m_Query.SubmitString = "PROC SQL;" + Environment.NewLine + "\t" + sql + ";" + Environment.NewLine + "QUIT;" + Environment.NewLine;
			return null;
		}
	}
}
