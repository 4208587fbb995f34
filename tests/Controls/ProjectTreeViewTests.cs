/*
 * Checks that the project tree mirrors the project as it changes, with project, flow, task and
 * code nodes nested and tagged with their elements. TreeViewEvent must fire for selections made on
 * the tree itself, but not for ones set through ActiveElement or SetState.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using GARRETRA.EG.Controls;
using GARRETRA.EG.Controls.EGProjectTreeView;
using GARRETRA.EG.ProjectElements;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.Controls
{
	public class ProjectTreeViewTests
	{
		[Fact]
		public void TreeFollowsTheProjectAndReportsOnlyTheUsersSelections()
		{
			ProjectCollection project = new ProjectCollection();
			ProjectTreeView view = new ProjectTreeView();
			view.CreateControl();
			List<EGTreeViewEventArgs> events = new List<EGTreeViewEventArgs>();
			// The handler takes its arguments by ref, so the lambda has to spell out its parameter
			// types.
			view.TreeViewEvent += (object sender, ref EGTreeViewEventArgs args) => events.Add(args);
			view.AddProject(project);

			ContainerElement flow = project.AddContainer(ContainerType.Pfd);
			CodeTask task = new CodeTask("Program", flow.ID);
			project.AddElement(task);
			// The Code element is built from the task and is expected under the task's node, one
			// level deeper.
			Code code = new Code(task);
			project.AddElement(code);

			TreeNode root = view.Tree.Nodes[0];
			Assert.Same(project, root.Tag);
			TreeNode flowNode = root.Nodes[0];
			Assert.Same(flow, flowNode.Tag);
			Assert.Single(flowNode.Nodes);
			Assert.Same(task, flowNode.Nodes[0].Tag);
			Assert.Same(code, flowNode.Nodes[0].Nodes[0].Tag);

			project.RenameElement(task, "Renamed");
			Assert.Equal("Renamed", view.Tree.Nodes[0].Nodes[0].Nodes[0].Text);

			view.ActiveElement = code;
			Assert.Same(code, view.ActiveElement);
			Assert.Empty(events);
			// Setting SelectedNode on the tree counts as a user's selection, so this is the first
			// change that is reported, naming the flow.
			view.Tree.SelectedNode = view.Tree.Nodes[0].Nodes[0];
			Assert.Equal(TreeViewEventType.SelectionChanged, events[0].EventType);
			Assert.Same(flow, events[0].Element);

			Assert.Equal(new Element[] { flow }, view.GetSelectedElements());
			view.SetState(task, true);
			view.SetState(code, true);
			view.SetState(code, false);
			Assert.Equal(new Element[] { task }, view.GetSelectedElements());

			// Deleting the selected task removes its node, and the selection falls back to the
			// flow that was chosen earlier on the tree.
			project.DeleteItemNoPrompt(task);
			Assert.Empty(view.Tree.Nodes[0].Nodes[0].Nodes);
			Assert.Equal(new Element[] { flow }, view.GetSelectedElements());

			view.RemoveProject();
			Assert.Empty(view.Tree.Nodes);
		}
	}
}
