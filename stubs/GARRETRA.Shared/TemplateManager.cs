// Stand-in for the maker's GARRETRA.Shared library: TemplateManager, the window from which the user manages the task
// templates of TaskTemplateUtilities.TaskTemplatesDirectory and launches a task from one.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using GARRETRA.Shared.AddIns.Consumers;

namespace GARRETRA.Shared
{
	/// <summary>
	/// The Template Manager: the templates by category (the sub-folders of the templates folder), with Run, New (from a
	/// task of the project), Rename and Delete; a template whose task the user may not use is shown disabled. Run closes
	/// the window with OK (<see cref="TemplateFileName"/> is the template to launch) and asks the host to open the
	/// manager again once the task is launched.
	/// </summary>
	public class TemplateManager : Form
	{
		private readonly TreeView m_Templates = new TreeView();
		private readonly Button m_Run = new Button { Text = "&Run", AutoSize = true };
		private readonly TaskIcons m_Icons;

		/// <summary>Creates the window listing the templates; <paramref name="icons"/> gives the tasks' icons.</summary>
		public TemplateManager(TaskIcons icons)
		{
			m_Icons = icons;
			Text = "Template Manager";
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Size = new Size(460, 380);
			m_Templates.Dock = DockStyle.Fill;
			m_Templates.HideSelection = false;
			m_Templates.LabelEdit = true;
			m_Templates.BeforeLabelEdit += (s, e) => e.CancelEdit = !(e.Node.Tag is string);
			m_Templates.AfterLabelEdit += OnRenamed;
			m_Templates.AfterSelect += delegate { m_Run.Enabled = Selected != null && m_Templates.SelectedNode.ForeColor != SystemColors.GrayText; };
			m_Templates.NodeMouseDoubleClick += delegate { m_Run.PerformClick(); };
			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
			Button close = new Button { Text = "Close", AutoSize = true, DialogResult = DialogResult.Cancel };
			Button delete = new Button { Text = "&Delete", AutoSize = true };
			Button rename = new Button { Text = "Re&name", AutoSize = true };
			Button create = new Button { Text = "&New from Task", AutoSize = true };
			buttons.Controls.AddRange(new Control[] { close, delete, rename, create, m_Run });
			Controls.AddRange(new Control[] { m_Templates, buttons });
			CancelButton = close;
			m_Run.Click += delegate
			{
				if (!m_Run.Enabled)
					return;
				TemplateFileName = Selected;
				TaskTemplateUtilities.OnSetTemplateManager();
				DialogResult = DialogResult.OK;
			};
			create.Click += delegate
			{
				TaskTemplateUtilities.OnCreateTemplateBasedOnTaskInProject();
				FillTemplates();
			};
			rename.Click += delegate
			{
				if (Selected != null)
					m_Templates.SelectedNode.BeginEdit();
			};
			delete.Click += delegate
			{
				if (Selected == null)
					return;
				File.Delete(Selected);
				FillTemplates();
				TaskTemplateUtilities.OnTemplateFolderModified();
			};
			FillTemplates();
		}

		/// <summary>The template file the user ran; null until then.</summary>
		public string TemplateFileName { get; private set; }

		private string Selected
		{
			get { return m_Templates.SelectedNode == null ? null : m_Templates.SelectedNode.Tag as string; }
		}

		// Lists the templates of each category folder under its name, then those of the templates folder itself.
		private void FillTemplates()
		{
			m_Templates.BeginUpdate();
			m_Templates.Nodes.Clear();
			string[] categories;
			TaskTemplateUtilities.EnumerateTemplateCategories(out categories);
			foreach (string category in categories)
			{
				TreeNode node = m_Templates.Nodes.Add(Path.GetFileName(category));
				AddTemplates(node.Nodes, category);
				node.Expand();
			}
			AddTemplates(m_Templates.Nodes, TaskTemplateUtilities.TaskTemplatesDirectory);
			m_Templates.EndUpdate();
			m_Run.Enabled = false;
		}

		private void AddTemplates(TreeNodeCollection nodes, string folder)
		{
			string[] files;
			TaskTemplateUtilities.EnumerateTemplatesFullPath(folder, out files);
			foreach (string file in files)
			{
				TaskTemplateManagement template = new TaskTemplateManagement(file, m_Icons);
				TreeNode node = nodes.Add(template.Name);
				node.Tag = template.FullPathName;
				if (!TaskTemplateUtilities.OnIsTemplateAuthorized(template.Task_CLSID))
					node.ForeColor = SystemColors.GrayText;
			}
		}

		// Writes the new name into the template file.
		private void OnRenamed(object sender, NodeLabelEditEventArgs e)
		{
			if (string.IsNullOrWhiteSpace(e.Label))
			{
				e.CancelEdit = true;
				return;
			}
			string file = (string)e.Node.Tag;
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			doc.DocumentElement.SetAttribute("Name", e.Label.Trim());
			doc.Save(file);
			TaskTemplateUtilities.OnTemplateFolderModified();
		}
	}
}
