using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.Shared;
using GARRETRA.Shared.AddIns;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A data task whose code is generated from its settings and writes one output table (append, filter and sort, cube slice).
	/// Show edits the settings; RollBack undoes the changes of the last Show.
	/// </summary>
	public abstract class GeneratedCodeTask : SubmitableElement
	{
		private static readonly Regex s_Table = new Regex(@"^[A-Za-z_]\w{0,7}\.[A-Za-z_]\w{0,31}$");
		private string m_OutputTable = string.Empty;
		private string m_SavedState;

		/// <summary>Creates the task (used when reading a project file).</summary>
		protected GeneratedCodeTask()
		{
		}

		/// <summary>Creates the task writing WORK.&lt;name&gt;.</summary>
		protected GeneratedCodeTask(string label, string container) : base(label, container)
		{
			m_OutputTable = "WORK." + Regex.Replace(label, @"\W", "_");
		}

		/// <summary>A task whose code is generated.</summary>
		public override TaskType TypeOfTask
		{
			get { return TaskType.GENERATEDCODING; }
		}

		/// <summary>The table written, as LIBRARY.TABLE.</summary>
		public string OutputTable
		{
			get { return m_OutputTable; }
			set { m_OutputTable = value ?? string.Empty; }
		}

		/// <summary>The code generated from the settings.</summary>
		public override string SubmitString
		{
			get { return BuildCode(); }
		}

		/// <summary>The code of the current settings.</summary>
		protected abstract string BuildCode();

		/// <summary>Adds the task's own rows to its dialog and returns what applies them (an error message, or null when applied).</summary>
		internal abstract Func<string> AddSettings(TaskDialog dialog);

		/// <summary>Shows the settings; Run and Save keep them (Run also asks to run now), Cancel keeps the old ones.</summary>
		public ShowResult Show(IWin32Window owner)
		{
			m_SavedState = ElementState.Capture(this);
			using (TaskDialog dialog = new TaskDialog(this, Label, 560, 400))
			{
				Func<string> apply = AddSettings(dialog);
				TextBox output = DialogLayout.AddRow(dialog.Grid, "&Output table:", new TextBox { Text = m_OutputTable }, false);
				dialog.ApplySettings = delegate
				{
					if (!s_Table.IsMatch(output.Text.Trim()))
					{
						return "Name the output table as LIBRARY.TABLE.";
					}
					string error = apply();
					if (error == null)
					{
						m_OutputTable = output.Text.Trim();
					}
					return error;
				};
				return dialog.ShowTask(owner);
			}
		}

		/// <summary>Takes back the changes made since the task was last shown, and links its inputs again.</summary>
		public void RollBack(ProjectCollection project)
		{
			if (m_SavedState != null)
			{
				ElementState.Restore(this, m_SavedState);
				m_SavedState = null;
			}
			if (project != null)
			{
				project.UpdateShortcutAssociations(this);
			}
		}

		/// <summary>The name of an input table in code: LIBRARY.MEMBER (the member alone when it has no library).</summary>
		internal static string TableName(ITaskInput input)
		{
			ICanBeInputData data = input as ICanBeInputData;
			if (data == null)
			{
				return string.Empty;
			}
			return string.IsNullOrEmpty(data.Library) ? data.Member : data.Library + "." + data.Member;
		}

		/// <summary>Makes <paramref name="inputs"/> the input data of the task, in this order.</summary>
		internal static void SetInputs(SubmitableElement task, IList<Element> inputs)
		{
			task.InputIDs.Clear();
			foreach (Element element in inputs)
			{
				task.AddInputData((ITaskInput)element);
			}
			if (task.Project != null)
			{
				task.Project.UpdateShortcutAssociations(task);
			}
		}

		/// <summary>Writes the output table.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			writer.WriteElementString("Output", m_OutputTable);
		}

		/// <summary>Reads what WriteXml wrote.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			m_OutputTable = ReadChildText(node, "Output", string.Empty);
		}
	}
}
