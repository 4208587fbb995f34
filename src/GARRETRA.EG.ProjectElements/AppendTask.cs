using System;
using System.Collections.Generic;
using System.Text;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>Appends tables: the output table holds the rows of each input table, one table after the other.</summary>
	public class AppendTask : GeneratedCodeTask
	{
		/// <summary>Creates the task (used when reading a project file).</summary>
		protected AppendTask()
		{
		}

		/// <summary>Creates the task on its first table (null for none) in the given container.</summary>
		public AppendTask(ITaskInput input, string container, ProjectCollection project)
			: base(project == null ? "Append Table" : project.GetDefaultTaskName(TaskType.APPEND), container)
		{
			if (input != null)
			{
				AddInputData(input);
			}
		}

		/// <summary>An append.</summary>
		public override TaskType TypeOfTask
		{
			get { return TaskType.APPEND; }
		}

		/// <summary>The append image.</summary>
		protected override Images.IMAGEID IconID
		{
			get { return Images.IMAGEID.DATA_APPEND; }
		}

		/// <summary>A data step setting the input tables in order.</summary>
		protected override string BuildCode()
		{
			List<string> tables = InputData.ConvertAll(TableName);
			StringBuilder code = new StringBuilder();
			code.AppendFormat("DATA {0};", OutputTable).AppendLine();
			code.AppendFormat("\tSET {0};", string.Join(" ", tables)).AppendLine();
			return code.AppendLine("RUN;").ToString();
		}

		/// <summary>The tables to append, chosen among the project's data.</summary>
		internal override Func<string> AddSettings(TaskDialog dialog)
		{
			ElementListPicker tables = DialogLayout.AddRow(dialog.Grid, null, new ElementListPicker("Data of the project:", "Tables to append:"), true);
			List<Element> available = InputData.ConvertAll(i => (Element)i);
			if (Project != null)
			{
				available.AddRange(Project.GetAvailableInput().ConvertAll(i => (Element)i).FindAll(e => !InputIDs.Contains(e.ID)));
			}
			tables.Fill(available, InputIDs, null);
			return delegate
			{
				if (tables.Chosen.Items.Count == 0)
				{
					return "Choose the tables to append.";
				}
				List<Element> chosen = new List<Element>();
				foreach (Element element in tables.Chosen.Items)
				{
					chosen.Add(element);
				}
				SetInputs(this, chosen);
				return null;
			};
		}
	}
}
