using System;
using System.Collections.Generic;
using System.Text;
using GARRETRA.Shared;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.Shared.Parameters;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// Makes the code of a stored process out of a task or of the runnable items of a flow, in run order, and collects
	/// what the stored process needs: the input data that no item of the list produces, the output data and the parameters.
	/// </summary>
	public class StoredProcessFromFlowGenerator
	{
		private readonly ProjectCollection m_Project;
		private readonly List<Element> m_Items = new List<Element>();

		/// <summary>Creates the generator for one task.</summary>
		public StoredProcessFromFlowGenerator(ProjectCollection project, SubmitableElement task) : this(project)
		{
			if (task == null)
			{
				throw new ArgumentNullException("task");
			}
			m_Items.Add(task);
		}

		/// <summary>Creates the generator for the items of a flow, in run order.</summary>
		public StoredProcessFromFlowGenerator(ProjectCollection project, ProcessObject[] processList) : this(project)
		{
			foreach (ProcessObject item in processList ?? new ProcessObject[0])
			{
				Element element = item.Runnable as Element;
				ShortCutToElement shortcut = element as ShortCutToElement;
				element = shortcut != null ? shortcut.ReferenceElement : element;
				if (element != null)
				{
					m_Items.Add(element);
				}
			}
		}

		private StoredProcessFromFlowGenerator(ProjectCollection project)
		{
			if (project == null)
			{
				throw new ArgumentNullException("project");
			}
			m_Project = project;
			Code = string.Empty;
			InputDataCollection = new List<ICanBeInputData>();
			OutputSaveAsPaths = new List<SaveAsPath>();
			Parameters = new ParameterWrapper[0];
		}

		/// <summary>The generated code.</summary>
		public string Code { get; private set; }

		/// <summary>The input data of the items that no item of the list produces.</summary>
		public List<ICanBeInputData> InputDataCollection { get; private set; }

		/// <summary>Where the items write their output data.</summary>
		public List<SaveAsPath> OutputSaveAsPaths { get; private set; }

		/// <summary>The project parameters the code refers to.</summary>
		public ParameterWrapper[] Parameters { get; private set; }

		/// <summary>
		/// Generates the code and the lists. Returns false when some item could not be carried into the code
		/// (a stored process, or a task whose work is done on this computer, such as an import, export or e-mail).
		/// </summary>
		public bool GenerateStoredProcessCode()
		{
			bool complete = true;
			StringBuilder code = new StringBuilder();
			InputDataCollection.Clear();
			OutputSaveAsPaths.Clear();
			List<ParameterWrapper> parameters = new List<ParameterWrapper>();
			foreach (Element item in m_Items)
			{
				SubmitableElement task = item as SubmitableElement;
				if (task == null || task is SourceElementTask || task.SubmitString.Trim().Length == 0)
				{
					complete = false;
					continue;
				}
				code.AppendFormat("/* {0} */", task.Label.Replace("*/", "* /")).AppendLine();
				code.AppendLine(task.SubmitString.TrimEnd()).AppendLine();
				foreach (ITaskInput input in task.InputData)
				{
					ICanBeInputData data = input as ICanBeInputData;
					Element inputElement = input as Element;
					Element producer = inputElement == null ? null : inputElement.GetParent();
					if (data != null && !m_Items.Contains(producer) && !InputDataCollection.Exists(d => d.IsSameData(data)))
					{
						InputDataCollection.Add(data);
					}
				}
				OutputSaveAsPaths.AddRange(task.ExpectedOutputDataAsSAP);
				foreach (string name in task.ParameterNames)
				{
					ParameterWrapper parameter = m_Project.Parameters.Parameter(name);
					if (parameter != null && !parameters.Contains(parameter))
					{
						parameters.Add(parameter);
					}
				}
			}
			Code = code.ToString();
			Parameters = parameters.ToArray();
			return complete;
		}
	}
}
