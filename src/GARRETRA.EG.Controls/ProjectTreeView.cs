/*
 * Shows a project as a tree and keeps it in step with the project. AddProject subscribes to the
 * project's events: an add, a delete or an open rebuilds the whole tree through Rebuild, while a
 * rename or a view update only relabels and recolours nodes. m_Nodes maps element IDs to nodes so
 * that selection, marks and relabels can find them. m_Checked holds the Ctrl+click marks, and
 * Rebuild drops marks for elements that are gone. Most user actions reach the host as
 * TreeViewEvent, but renames, deletes and dropped objects go straight to the project.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using GARRETRA.EG.Controls.EGProjectTreeView;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.ProjectElements.Services;
using GARRETRA.Shared;

namespace GARRETRA.EG.Controls
{
	/// <summary>
	/// The project tree: the project, its containers (process flows), the elements of each container
	/// and, under each element, what it produced. Kept in step with the project's events; the user's
	/// requests reach the host as TreeViewEvent.
	/// </summary>
	public class ProjectTreeView : UserControl
	{
		private readonly TreeView m_Tree = new TreeView();
		/// <summary>
		/// Keyed by element ID and filled by AddNode. Rebuild clears it, and an element added twice
		/// with one ID overwrites the earlier entry.
		/// </summary>
		private readonly Dictionary<string, TreeNode> m_Nodes = new Dictionary<string, TreeNode>();
		/// <summary>
		/// Marked elements in the order they were marked. They are kept apart from the tree's
		/// single SelectedNode so that GetSelectedElements can return several.
		/// </summary>
		private readonly List<Element> m_Checked = new List<Element>();
		private ProjectCollection m_Project;
		/// <summary>
		/// True while the code moves the selection itself; during that time OnAfterSelect raises no
		/// SelectionChanged.
		/// </summary>
		private bool m_Updating;

		/// <summary>
		/// Creates the tree, without a project.
		/// </summary>
		public ProjectTreeView()
		{
			this.MessageBoxCaption = string.Empty;
			this.m_Tree.Dock = DockStyle.Fill;
			this.m_Tree.HideSelection = false;
			this.m_Tree.LabelEdit = true;
			this.m_Tree.AllowDrop = true;
			this.m_Tree.ImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
			this.m_Tree.AfterSelect += this.OnAfterSelect;
			this.m_Tree.NodeMouseClick += this.OnNodeMouseClick;
			this.m_Tree.NodeMouseDoubleClick += (s, e) => this.Fire(TreeViewEventType.OpenElement, ElementOf(e.Node));
			// A node can be renamed only if it carries an element and has a parent, so the root
			// node (the project) can't be renamed.
			this.m_Tree.BeforeLabelEdit += (s, e) => e.CancelEdit = !(ElementOf(e.Node) is Element) || e.Node.Parent == null;
			this.m_Tree.AfterLabelEdit += this.OnAfterLabelEdit;
			this.m_Tree.KeyDown += this.OnTreeKeyDown;
			// Fire drops the event when no node is selected, because then the active element is
			// null.
			this.m_Tree.GotFocus += (s, e) => this.Fire(TreeViewEventType.HandleEnter, this.ActiveElement);
			// Accepts a copy only when a project is shown and ProcessFlowCanvas.CanDrop accepts
			// the dragged data.
			this.m_Tree.DragEnter += (s, e) => e.Effect = ProcessFlowCanvas.CanDrop(e.Data) && this.m_Project != null ? DragDropEffects.Copy : DragDropEffects.None;
			this.m_Tree.DragDrop += this.OnTreeDragDrop;
			this.Controls.Add(this.m_Tree);
		}

		/// <summary>
		/// The user's requests (open, run, properties, selection changed, ...).
		/// </summary>
		public event EGTreeViewEventHandler TreeViewEvent;

		/// <summary>
		/// Asks the host whether the user may use a task.
		/// </summary>
		public event TaskAuthorizationEventHandler IsTaskAuthorized;

		/// <summary>
		/// The tree control (nodes: project, containers, elements, what they produced).
		/// </summary>
		internal TreeView Tree
		{
			get { return this.m_Tree; }
		}

		/// <summary>
		/// The caption of the tree's own messages.
		/// </summary>
		public string MessageBoxCaption { get; set; }

		/// <summary>
		/// The element of the selected node (the project for the root); setting it selects its node
		/// without raising SelectionChanged.
		/// </summary>
		public Element ActiveElement
		{
			get { return ElementOf(this.m_Tree.SelectedNode); }
			set
			{
				TreeNode node;
				// Restores the earlier flag instead of clearing it, so calling this setter from
				// inside Rebuild, where the flag is already true, doesn't end the suppression
				// early.
				bool updating = this.m_Updating;
				this.m_Updating = true;
				try
				{
					// A null element, or one that has no node, clears the selection.
					this.m_Tree.SelectedNode = value != null && this.m_Nodes.TryGetValue(value.ID, out node) ? node : null;
				}
				finally
				{
					this.m_Updating = updating;
				}
			}
		}

		/// <summary>
		/// Shows the given project.
		/// </summary>
		public void AddProject(ProjectCollection project)
		{
			// Unsubscribing from the previous project first stops handlers being attached twice;
			// passing the same project again unsubscribes it and then subscribes it again.
			this.RemoveProject();
			this.m_Project = project;
			if (project != null)
			{
				project.ElementAdded += this.OnProjectChanged;
				project.ElementsHaveBeenDeleted += this.OnProjectChanged;
				project.ElementRenamed += this.OnElementRenamed;
				project.ProjectOpened += this.OnProjectChanged;
				project.UpdateElementView += this.OnElementRenamed;
			}
			this.Rebuild();
		}

		/// <summary>
		/// Stops showing the project.
		/// </summary>
		public void RemoveProject()
		{
			if (this.m_Project != null)
			{
				this.m_Project.ElementAdded -= this.OnProjectChanged;
				this.m_Project.ElementsHaveBeenDeleted -= this.OnProjectChanged;
				this.m_Project.ElementRenamed -= this.OnElementRenamed;
				this.m_Project.ProjectOpened -= this.OnProjectChanged;
				this.m_Project.UpdateElementView -= this.OnElementRenamed;
				this.m_Project = null;
			}
			// Marks are cleared even when no project was shown.
			this.m_Checked.Clear();
			this.Rebuild();
		}

		/// <summary>
		/// Marks the element as selected (true) or not (false); (null, false) clears every mark.
		/// </summary>
		public void SetState(Element element, bool selected)
		{
			// SetState(null, true) changes no mark and only repaints.
			if (element == null)
			{
				if (!selected)
					this.m_Checked.Clear();
			}
			else if (!selected)
			{
				this.m_Checked.Remove(element);
			}
			else if (!this.m_Checked.Contains(element) && this.m_Nodes.ContainsKey(element.ID))
			{
				this.m_Checked.Add(element);
			}
			this.PaintMarks();
		}

		/// <summary>
		/// The marked elements (Ctrl+click or SetState), or else the element of the selected node.
		/// </summary>
		public List<Element> GetSelectedElements()
		{
			// A copy is returned, so changing the result leaves m_Checked as it is.
			List<Element> selected = new List<Element>(this.m_Checked);
			Element active = this.ActiveElement;
			// For example, with two elements marked, both are returned whatever node is selected;
			// with none marked and a flow selected, the result is that flow alone.
			if (selected.Count == 0 && active != null)
			{
				selected.Add(active);
			}
			return selected;
		}

		#region Building

		private void Rebuild()
		{
			// Records the IDs of expanded nodes before clearing, so those nodes reopen after the
			// rebuild; IDs that no longer exist are skipped.
			List<string> expanded = new List<string>();
			foreach (KeyValuePair<string, TreeNode> pair in this.m_Nodes)
			{
				if (pair.Value.IsExpanded)
					expanded.Add(pair.Key);
			}
			Element active = this.ActiveElement;
			this.m_Updating = true;
			this.m_Tree.BeginUpdate();
			try
			{
				this.m_Tree.Nodes.Clear();
				this.m_Nodes.Clear();
				// AddNode appends one image per node, so without this clear the image list would
				// grow on every rebuild.
				this.m_Tree.ImageList.Images.Clear();
				if (this.m_Project != null)
				{
					TreeNode root = this.AddNode(this.m_Tree.Nodes, this.m_Project);
					foreach (ContainerElement container in this.m_Project.ContainerList)
					{
						TreeNode flow = this.AddNode(root.Nodes, container);
						foreach (Element element in this.m_Project.GetAllElementsInContainer(container.ID))
						{
							Element producer = element.GetParent();
							// Only an element with no producer, or with a producer in another
							// container, starts a branch directly under the flow. For example, a
							// data set produced by a task in the same flow is placed under that
							// task by AddBranch, not under the flow.
							if (producer == null || producer.Container != container.ID)
								this.AddBranch(flow.Nodes, element, new HashSet<Element>());
						}
					}
					root.Expand();
					foreach (string id in expanded)
					{
						TreeNode node;
						if (this.m_Nodes.TryGetValue(id, out node))
							node.Expand();
					}
				}
				// Drops the marks of elements that no longer have a node.
				this.m_Checked.RemoveAll(e => !this.m_Nodes.ContainsKey(e.ID));
				// Restores the earlier selection while m_Updating is true, so the host gets no
				// SelectionChanged for it.
				this.ActiveElement = active;
			}
			finally
			{
				this.m_Tree.EndUpdate();
				// The flag is reset to false rather than to its earlier value.
				this.m_Updating = false;
			}
			this.PaintMarks();
		}

		private void AddBranch(TreeNodeCollection nodes, Element element, HashSet<Element> seen)
		{
			// seen stops a cycle in the child graph from recursing forever. The m_Nodes check
			// keeps an element that another branch already added from appearing twice, which
			// matters because each top-level element starts with a fresh seen set.
			if (!seen.Add(element) || this.m_Nodes.ContainsKey(element.ID))
				return;
			TreeNode node = this.AddNode(nodes, element);
			foreach (Element child in this.m_Project.GetChildren(element))
			{
				// A child returned by GetChildren is nested here only if this element is its
				// parent; otherwise it is left to its own parent's branch.
				if (ReferenceEquals(child.GetParent(), element))
					this.AddBranch(node.Nodes, child, seen);
			}
		}

		private TreeNode AddNode(TreeNodeCollection nodes, Element element)
		{
			this.m_Tree.ImageList.Images.Add(element.BitmapSmall);
			// Each node gets its own image, the one just appended, at index Count - 1.
			int image = this.m_Tree.ImageList.Images.Count - 1;
			TreeNode node = nodes.Add(element.ID, element.Label, image, image);
			node.Tag = element;
			this.m_Nodes[element.ID] = node;
			return node;
		}

		private void PaintMarks()
		{
			foreach (TreeNode node in this.m_Nodes.Values)
			{
				bool marked = this.m_Checked.Contains(ElementOf(node));
				node.BackColor = marked ? SystemColors.Highlight : Color.Empty;
				// Marked nodes take the highlight colours; an unmarked element with an error is
				// drawn in Firebrick.
				node.ForeColor = marked ? SystemColors.HighlightText : ElementOf(node).HasError ? Color.Firebrick : Color.Empty;
			}
		}

		private static Element ElementOf(TreeNode node)
		{
			return node == null ? null : node.Tag as Element;
		}

		#endregion

		#region User actions

		private void OnAfterSelect(object sender, TreeViewEventArgs e)
		{
			// Selections made by the code (m_Updating) and nodes without an element are not
			// reported.
			if (!this.m_Updating && ElementOf(e.Node) != null)
				this.Fire(TreeViewEventType.SelectionChanged, ElementOf(e.Node));
		}

		private void OnNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			Element element = ElementOf(e.Node);
			// Ctrl+left-click toggles the mark. The project can't be marked.
			if (e.Button == MouseButtons.Left && (Control.ModifierKeys & Keys.Control) == Keys.Control && !(element is ProjectCollection))
			{
				this.SetState(element, !this.m_Checked.Contains(element));
			}
			else if (e.Button == MouseButtons.Right)
			{
				// Selects the node first, because the menu's Rename acts on SelectedNode.
				this.m_Tree.SelectedNode = e.Node;
				this.BuildContextMenu(element).Show(this.m_Tree, e.Location);
			}
		}

		private void OnAfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			Element element = ElementOf(e.Node);
			// The tree's own edit is always cancelled. The node text changes only when the project
			// raises ElementRenamed and OnElementRenamed relabels the node, so a rejected name
			// never shows. A null label means the edit was cancelled.
			e.CancelEdit = true;
			if (e.Label == null || this.m_Project == null || element == null)
				return;
			try
			{
				this.m_Project.RenameElement(element, e.Label.Trim());
			}
			catch (ArgumentException ex)
			{
				// Only an ArgumentException from RenameElement is shown, as a warning; other
				// exceptions propagate.
				MessageBox.Show(this, ex.Message, this.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void OnTreeKeyDown(object sender, KeyEventArgs e)
		{
			Element element = this.ActiveElement;
			if (element == null)
				return;
			// Enter opens the element, Delete deletes any element but the project, and F2 starts a
			// rename.
			if (e.KeyCode == Keys.Enter)
			{
				this.Fire(TreeViewEventType.OpenElement, element);
			}
			else if (e.KeyCode == Keys.Delete && !(element is ProjectCollection))
			{
				this.m_Project.DeleteItem(element);
			}
			else if (e.KeyCode == Keys.F2 && this.m_Tree.SelectedNode != null)
			{
				this.m_Tree.SelectedNode.BeginEdit();
			}
			else
			{
				// Other keys are left unhandled so the tree processes them as usual.
				return;
			}
			e.Handled = true;
		}

		private void OnTreeDragDrop(object sender, DragEventArgs e)
		{
			if (this.m_Project == null)
				return;
			// Drop coordinates are in screen space, so they are converted first. The target is
			// null when the drop lands on empty space.
			Element target = ElementOf(this.m_Tree.GetNodeAt(this.m_Tree.PointToClient(new Point(e.X, e.Y))));
			DNADecoder decoder = e.Data.GetData(typeof(DNADecoder)) as DNADecoder;
			// One drop may carry several formats, and each format found is handled independently:
			// an object, a task, and files.
			if (decoder != null)
				this.m_Project.DropObject(decoder, target);
			EGTreeViewEventArgs task = new EGTreeViewEventArgs(TreeViewEventType.AddTask, target) { Info = e.Data.GetData(TaskListView.DragFormat) as string };
			if (task.Info != null)
				this.Fire(ref task);
			string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
			if (files == null)
				return;
			foreach (string file in files)
			{
				// A file with the .egp extension, in any letter case, opens as a project; every
				// other file is added as a local item.
				bool isProject = string.Equals(Path.GetExtension(file), ".egp", StringComparison.OrdinalIgnoreCase);
				EGTreeViewEventArgs args = new EGTreeViewEventArgs(isProject ? TreeViewEventType.OpenExistingProject : TreeViewEventType.AddExistingLocalItem, target);
				args.Decoder = DecoderFactory.Create(new FileInfo(file));
				this.Fire(ref args);
			}
		}

		private ContextMenuStrip BuildContextMenu(Element element)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			// Disposal is deferred with BeginInvoke so the menu isn't disposed while its own
			// Closed event is still running.
			menu.Closed += (s, e) => this.BeginInvoke(new MethodInvoker(menu.Dispose));
			// The project's menu is complete at this point and returns early.
			if (element is ProjectCollection)
			{
				this.AddItem(menu.Items, "&New Project", TreeViewEventType.NewProject, element);
				this.AddItem(menu.Items, "&Open Project...", TreeViewEventType.AddProjectFile, element);
				this.AddItem(menu.Items, "&Run Project", TreeViewEventType.RunProject, element);
				this.AddItem(menu.Items, "&Close Project", TreeViewEventType.CloseProject, element);
				this.AddItem(menu.Items, string.Format(ProcessFlowCanvas.MenuText("File.Schedule.Format"), element.Label), TreeViewEventType.ScheduleElement, element);
				this.AddItem(menu.Items, "P&roperties", TreeViewEventType.Properties, element);
				return menu;
			}
			IRunnable runnable = element as IRunnable;
			this.AddItem(menu.Items, "&Open", TreeViewEventType.OpenElement, element);
			if (runnable != null)
			{
				// Modify is enabled only when the host authorizes the task, and Run only when the
				// element can run.
				this.AddItem(menu.Items, "&Modify", TreeViewEventType.ModifyElement, element).Enabled = this.IsAuthorized(element);
				this.AddItem(menu.Items, "&Run", TreeViewEventType.RunElement, element).Enabled = runnable.CanRun;
				this.AddItem(menu.Items, "Create S&tored Process...", TreeViewEventType.CreateStoredProcess, element);
			}
			if (element.Type == ElementType.ProcessFlow)
				this.AddItem(menu.Items, string.Format(ProcessFlowCanvas.MenuText("File.Schedule.Format"), element.Label), TreeViewEventType.ScheduleElement, element);
			// Action types arrive as names and are parsed into TreeViewEventType; Enum.Parse
			// throws if a name is not a member.
			ProcessFlowCanvas.AddElementActions(element, (text, type) => this.AddItem(menu.Items, text, (TreeViewEventType)Enum.Parse(typeof(TreeViewEventType), type), element));
			// Containers get no save, export or send entries.
			if (!(element is ContainerElement))
			{
				menu.Items.Add(new ToolStripSeparator());
				this.AddItem(menu.Items, "&Save", TreeViewEventType.Save, element).Enabled = element is ISaveable;
				this.AddItem(menu.Items, "Save &As...", TreeViewEventType.SaveAs, element).Enabled = element is ISaveable;
				this.AddItem(menu.Items, "&Export...", TreeViewEventType.ExportAs, element).Enabled = element is IExportable;
				ToolStripMenuItem sendTo = new ToolStripMenuItem("Sen&d To");
				this.AddItem(sendTo.DropDownItems, "Microsoft &Excel", TreeViewEventType.SendToExcel, element).Enabled = element.CanSendToExcel;
				this.AddItem(sendTo.DropDownItems, "Microsoft &Word", TreeViewEventType.SendToWord, element).Enabled = element.CanSendToWord;
				this.AddItem(sendTo.DropDownItems, "Microsoft &PowerPoint", TreeViewEventType.SendToPowerPoint, element).Enabled = element.CanSendToPowerPoint;
				this.AddItem(sendTo.DropDownItems, "E-&mail Recipient", TreeViewEventType.SendToMail, element).Enabled = element.CanSendToMailRecipient;
				this.AddItem(sendTo.DropDownItems, "&Default Viewer", TreeViewEventType.SendToSystemViewer, element).Enabled = element.CanSendToSystemViewer;
				menu.Items.Add(sendTo);
			}
			menu.Items.Add(new ToolStripSeparator());
			// Rename and Delete act directly on the tree and the project instead of going through
			// the host.
			menu.Items.Add("Rena&me", null, (s, e) => this.m_Tree.SelectedNode.BeginEdit());
			menu.Items.Add("De&lete", null, (s, e) => this.m_Project.DeleteItem(element));
			this.AddItem(menu.Items, "P&roperties", TreeViewEventType.Properties, element);
			return menu;
		}

		private ToolStripItem AddItem(ToolStripItemCollection items, string text, TreeViewEventType type, Element element)
		{
			// The click handler keeps the type and element given here and fires them when the item
			// is clicked.
			return items.Add(text, null, (s, e) => this.Fire(type, element));
		}

		private bool IsAuthorized(Element element)
		{
			string clsid = ProcessFlowCanvas.TaskClsid(element);
			TaskAuthorizationEventHandler handler = this.IsTaskAuthorized;
			// With no task ID or no handler, the element counts as authorized.
			if (clsid == null || handler == null)
				return true;
			TaskAuthorizationEventArgs args = new TaskAuthorizationEventArgs(clsid);
			handler(args);
			return args.Authorized;
		}

		private void Fire(TreeViewEventType type, Element element)
		{
			// A null element raises no event.
			if (element != null)
			{
				EGTreeViewEventArgs args = new EGTreeViewEventArgs(type, element);
				this.Fire(ref args);
			}
		}

		private void Fire(ref EGTreeViewEventArgs args)
		{
			// Copying the handler to a local before the check means an unsubscribe between the
			// check and the call can't leave a null delegate.
			EGTreeViewEventHandler handler = this.TreeViewEvent;
			if (handler != null)
				handler(this, ref args);
		}

		#endregion

		#region Project events

		private void OnProjectChanged(object sender, ProjectCollectionEventArgs e)
		{
			// Project events may arrive on another thread, so the call is reposted to the
			// control's thread with the same arguments before rebuilding.
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new ProjectCollection.ProjectCollectionEventHandler(this.OnProjectChanged), sender, e);
				return;
			}
			this.Rebuild();
		}

		private void OnElementRenamed(object sender, ProjectCollectionEventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new ProjectCollection.ProjectCollectionEventHandler(this.OnElementRenamed), sender, e);
				return;
			}
			TreeNode node;
			// Only an element that has a node is relabelled. The repaint also refreshes the error
			// colour, because UpdateElementView is routed here too.
			if (e.element != null && this.m_Nodes.TryGetValue(e.element.ID, out node))
			{
				node.Text = e.element.Label;
				this.PaintMarks();
			}
		}

		#endregion
	}
}
