using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements;
using GARRETRA.Shared;

namespace GARRETRA.EG.Controls
{
	/// <summary>
	/// The process flow view: shows the active process flow of the project (ProcessView draws it and
	/// raises the requests MainForm handles), and runs the flow, a branch, the selection or the project
	/// by asking the host through ProcessView's RunProcessFlowEvent.
	/// </summary>
	public class ProcessFlowView : UserControl
	{
		private readonly Panel m_Scroller = new Panel();
		private readonly ProcessFlowCanvas m_Canvas = new ProcessFlowCanvas();

		/// <summary>
		/// Creates the view, without a project.
		/// </summary>
		public ProcessFlowView()
		{
			this.m_Scroller.Dock = DockStyle.Fill;
			this.m_Scroller.AutoScroll = true;
			this.m_Scroller.BackColor = System.Drawing.SystemColors.Window;
			this.m_Canvas.Location = new System.Drawing.Point(0, 0);
			this.m_Scroller.Controls.Add(this.m_Canvas);
			this.m_Scroller.Resize += (s, e) => this.m_Canvas.UpdateExtent();
			this.Controls.Add(this.m_Scroller);
		}

		/// <summary>
		/// The drawing of the flow, with the events the host handles.
		/// </summary>
		public ProcessFlowCanvas ProcessView
		{
			get { return this.m_Canvas; }
		}

		/// <summary>
		/// Shows the given project (its first process flow).
		/// </summary>
		public void AddProject(ProjectCollection project)
		{
			this.m_Canvas.Project = project;
		}

		/// <summary>
		/// Stops showing the project.
		/// </summary>
		public void RemoveProject()
		{
			this.m_Canvas.Project = null;
		}

		/// <summary>
		/// The process flow shown, or null.
		/// </summary>
		public ContainerElement ActiveFlow
		{
			get { return this.m_Canvas.Flow; }
		}

		/// <summary>
		/// The process flow shown, or the project when it has none; null without a project.
		/// </summary>
		public Element ActiveContainer
		{
			get { return (Element)this.m_Canvas.Flow ?? this.m_Canvas.Project; }
		}

		/// <summary>
		/// The element the user works on: a selected element, the flow, or the project. Setting a flow
		/// shows it; setting an element shows its flow and selects it; setting the project makes the
		/// next Run run the whole project.
		/// </summary>
		public Element ActiveElement
		{
			get { return this.m_Canvas.ActiveElement; }
			set { this.m_Canvas.ActiveElement = value; }
		}

		/// <summary>
		/// The data new tasks take as input.
		/// </summary>
		public ICanBeInputData ActiveData
		{
			get { return this.m_Canvas.ActiveData; }
			set
			{
				this.m_Canvas.ActiveData = value;
				this.m_Canvas.Invalidate();
			}
		}

		/// <summary>
		/// True when elements were moved since the project was opened or saved.
		/// </summary>
		public bool IsDirty
		{
			get { return this.m_Canvas.IsDirty; }
		}

		/// <summary>
		/// True when Run would run something: a selected element (or, with the project active, any element) can run.
		/// </summary>
		public bool CanRun
		{
			get { return this.SelectionToRun() != null; }
		}

		/// <summary>
		/// True when exactly one element is selected and it can run.
		/// </summary>
		public bool CanRunBranch
		{
			get
			{
				IList<Element> selected = this.m_Canvas.GetSelectedElements();
				IRunnable runnable = selected.Count == 1 ? selected[0] as IRunnable : null;
				return runnable != null && runnable.CanRun;
			}
		}

		/// <summary>
		/// True when some element of the project can run.
		/// </summary>
		public bool CanRunProject
		{
			get { return HasRunnable(this.ProjectProcessList()); }
		}

		/// <summary>
		/// True when the shown flow has elements that can run (and so can be scheduled).
		/// </summary>
		public bool CanScheduleActiveFlow
		{
			get { return this.ActiveFlow != null && HasRunnable(this.m_Canvas.GetProcessList()); }
		}

		/// <summary>
		/// Ends any edit in progress in the drawing (a rename is kept).
		/// </summary>
		public void Flush()
		{
			this.m_Canvas.Flush();
		}

		/// <summary>
		/// Selects the element (true) or takes it out of the selection (false); (null, false) clears the selection.
		/// </summary>
		public void SetState(Element element, bool selected)
		{
			this.m_Canvas.SetState(element, selected);
		}

		/// <summary>
		/// Runs the selected elements; with the project active, the whole project.
		/// </summary>
		public void Run()
		{
			ICollection<Element> selection = this.SelectionToRun();
			if (selection != null)
			{
				this.m_Canvas.RequestRun(selection.Count == 0 ? null : selection, this.ProjectProcessList());
			}
		}

		/// <summary>
		/// Runs the selected element and everything downstream of it.
		/// </summary>
		public void RunBranch()
		{
			if (this.CanRunBranch)
			{
				this.m_Canvas.RequestRun(this.m_Canvas.GetBranch(this.m_Canvas.GetSelectedElements()[0]), this.m_Canvas.GetProcessList());
			}
		}

		/// <summary>
		/// Runs the whole process flow shown.
		/// </summary>
		public void RunFlow()
		{
			this.m_Canvas.RequestRun(null, this.m_Canvas.GetProcessList());
		}

		/// <summary>
		/// What Run runs: the selected elements, an empty list for the whole project, or null when nothing can run.
		/// </summary>
		private ICollection<Element> SelectionToRun()
		{
			if (this.m_Canvas.ActiveElement is ProjectCollection)
			{
				return this.CanRunProject ? new List<Element>() : null;
			}
			List<Element> selection = new List<Element>();
			foreach (Element element in this.m_Canvas.GetSelectedElements())
			{
				IRunnable runnable = element as IRunnable;
				if (runnable != null && runnable.CanRun)
				{
					selection.Add(element);
				}
			}
			return selection.Count > 0 ? selection : null;
		}

		private List<ProcessObject> ProjectProcessList()
		{
			List<ProcessObject> list = new List<ProcessObject>();
			if (this.m_Canvas.Project != null)
			{
				foreach (ContainerElement container in this.m_Canvas.Project.ContainerList)
				{
					list.AddRange(container.GetProcessList());
				}
			}
			return list;
		}

		private static bool HasRunnable(IEnumerable<ProcessObject> list)
		{
			foreach (ProcessObject process in list)
			{
				if (process.Runnable.CanRun)
				{
					return true;
				}
			}
			return false;
		}
	}
}
