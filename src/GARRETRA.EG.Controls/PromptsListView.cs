using System;
using System.Windows.Forms;
using GARRETRA.EG.Controls.Parameters;
using GARRETRA.EG.ProjectElements;
using GARRETRA.Shared.Parameters;

namespace GARRETRA.EG.Controls
{
	/// <summary>
	/// The project's prompts (parameters): name, prompt text and current value. Opening the list
	/// (double-click, Enter or its menu) shows the prompt manager, which loads values and browses
	/// data through the host's callbacks.
	/// </summary>
	public class PromptsListView : UserControl
	{
		private readonly ListView m_List = new ListView();
		private ProjectCollection m_Project;

		/// <summary>
		/// Creates an empty list.
		/// </summary>
		public PromptsListView()
		{
			this.m_List.Dock = DockStyle.Fill;
			this.m_List.View = View.Details;
			this.m_List.FullRowSelect = true;
			this.m_List.MultiSelect = false;
			this.m_List.Columns.Add("Name", 110);
			this.m_List.Columns.Add("Prompt", 160);
			this.m_List.Columns.Add("Value", 110);
			this.m_List.ItemActivate += (s, e) => this.ShowPromptManager();
			this.m_List.ContextMenuStrip = new ContextMenuStrip();
			this.m_List.ContextMenuStrip.Items.Add("&Prompt Manager...", null, (s, e) => this.ShowPromptManager());
			this.m_List.ContextMenuStrip.Opening += (s, e) => e.Cancel = this.m_Project == null;
			this.Controls.Add(this.m_List);
		}

		/// <summary>
		/// Loads the data a prompt's values are taken from.
		/// </summary>
		public GetValuesCallback GetValuesCallback { get; set; }

		/// <summary>
		/// Chooses a data set for a prompt's default value.
		/// </summary>
		public BrowseForDataSource BrowseForDataSource { get; set; }

		/// <summary>
		/// True to offer data columns by label rather than by name.
		/// </summary>
		public bool ShowColumnLabels { get; set; }

		/// <summary>
		/// Shows the prompts of the given project, and follows their changes.
		/// </summary>
		public void AddProject(ProjectCollection project)
		{
			this.RemoveProject();
			this.m_Project = project;
			if (project != null)
				project.ParametersModified += this.OnParametersModified;
			this.Fill();
		}

		/// <summary>
		/// Stops showing the project's prompts.
		/// </summary>
		public void RemoveProject()
		{
			if (this.m_Project != null)
				this.m_Project.ParametersModified -= this.OnParametersModified;
			this.m_Project = null;
			this.Fill();
		}

		/// <summary>
		/// Shows the prompt manager over the project's prompts; when it closes, the project tells
		/// its listeners (this list among them) that the parameters changed.
		/// </summary>
		internal void ShowPromptManager()
		{
			if (this.m_Project == null)
				return;
			using (MacroManager manager = new MacroManager(this.m_Project.Parameters, this.ShowColumnLabels, this.BrowseForDataSource))
			{
				manager.GetValuesMethod = this.GetValuesCallback;
				if (this.GetValuesCallback != null)
				{
					manager.AddLoadOption(new GetValuesOption("Local file...", null, LoadValueOptionType.File));
					manager.AddLoadOption(new GetValuesOption("Server data...", null, LoadValueOptionType.Server));
					manager.AddLoadOption(new GetValuesOption("Project data...", this.m_Project.IconSmall, LoadValueOptionType.Project));
				}
				manager.ShowDialog(this);
			}
			this.m_Project.FireParametersModified();
		}

		private void OnParametersModified(object sender, EventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new EventHandler(this.OnParametersModified), sender, e);
				return;
			}
			this.Fill();
		}

		private void Fill()
		{
			this.m_List.BeginUpdate();
			this.m_List.Items.Clear();
			if (this.m_Project != null)
			{
				foreach (ParameterWrapper parameter in this.m_Project.Parameters.ParametersCollection)
				{
					this.m_List.Items.Add(new ListViewItem(new[] { parameter.Name, parameter.Prompt, parameter.Value }) { Tag = parameter });
				}
			}
			this.m_List.EndUpdate();
		}
	}
}
