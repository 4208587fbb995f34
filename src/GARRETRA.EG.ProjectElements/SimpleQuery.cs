using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>Filters and sorts one table: the output table holds the rows of the input that meet the filter, in the sort order.</summary>
	public class SimpleQuery : GeneratedCodeTask
	{
		private string m_Filter = string.Empty;
		private string m_Sort = string.Empty;

		/// <summary>Creates the task (used when reading a project file).</summary>
		protected SimpleQuery()
		{
		}

		/// <summary>Creates the filter and sort of <paramref name="input"/> in the given container.</summary>
		public SimpleQuery(ITaskInput input, string container, ProjectCollection project)
			: base(project == null ? "Filter and Sort" : project.GetDefaultTaskName(TaskType.SIMPLEQUERY), container)
		{
			AddInputData(input);
		}

		/// <summary>A filter and sort.</summary>
		public override TaskType TypeOfTask
		{
			get { return TaskType.SIMPLEQUERY; }
		}

		/// <summary>The filter image.</summary>
		protected override Images.IMAGEID IconID
		{
			get { return Images.IMAGEID.DATA_FILTER; }
		}

		/// <summary>The condition the rows kept meet (SQL WHERE), empty for all rows.</summary>
		public string Filter
		{
			get { return m_Filter; }
			set { m_Filter = (value ?? string.Empty).Trim(); }
		}

		/// <summary>The columns to sort by (SQL ORDER BY), empty to keep the order.</summary>
		public string Sort
		{
			get { return m_Sort; }
			set { m_Sort = (value ?? string.Empty).Trim(); }
		}

		/// <summary>An SQL query on the input.</summary>
		protected override string BuildCode()
		{
			string input = InputData.Count > 0 ? TableName(InputData[0]) : string.Empty;
			StringBuilder sql = new StringBuilder("PROC SQL;").AppendLine();
			sql.AppendFormat("\tCREATE TABLE {0} AS SELECT * FROM {1}", OutputTable, input);
			if (m_Filter.Length > 0)
			{
				sql.Append(" WHERE ").Append(m_Filter);
			}
			if (m_Sort.Length > 0)
			{
				sql.Append(" ORDER BY ").Append(m_Sort);
			}
			return sql.AppendLine(";").AppendLine("QUIT;").ToString();
		}

		/// <summary>The filter and the sort columns.</summary>
		internal override Func<string> AddSettings(TaskDialog dialog)
		{
			TextBox filter = DialogLayout.AddRow(dialog.Grid, "&Filter (WHERE):", new TextBox { Text = m_Filter }, false);
			TextBox sort = DialogLayout.AddRow(dialog.Grid, "&Sort (ORDER BY):", new TextBox { Text = m_Sort }, false);
			return delegate
			{
				Filter = filter.Text;
				Sort = sort.Text;
				return null;
			};
		}

		/// <summary>Writes the filter and the sort.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			writer.WriteElementString("Filter", m_Filter);
			writer.WriteElementString("Sort", m_Sort);
		}

		/// <summary>Reads what WriteXml wrote.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			m_Filter = ReadChildText(node, "Filter", string.Empty);
			m_Sort = ReadChildText(node, "Sort", string.Empty);
		}
	}
}
