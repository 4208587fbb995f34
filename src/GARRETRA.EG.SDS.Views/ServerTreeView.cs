using System;

namespace GARRETRA.EG.SDS.Views
{
	/// <summary>
	/// The server list: servers, their libraries and data sets, and their files.
	/// </summary>
	public class ServerTreeView : View
	{
		/// <summary>Creates the (empty) view; <see cref="View.Display"/> fills it.</summary>
		public ServerTreeView()
			: base(new TreeView())
		{
		}

		/// <summary>The tree, for its ItemOpened and ContextMenuInvoked events.</summary>
		public TreeView SDSTreeView
		{
			get { return Tree; }
		}

		/// <summary>What the tree shows; a change applies from the next <see cref="View.Display"/>.</summary>
		public eFilter Filter
		{
			get { return Tree.Filter; }
			set { Tree.Filter = value; }
		}
	}
}
