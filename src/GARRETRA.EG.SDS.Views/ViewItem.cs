using System;
using System.Windows.Forms;
using GARRETRA.EG.SDS.Model;

namespace GARRETRA.EG.SDS.Views
{
	/// <summary>
	/// A node of an SDS tree: one object of the server model. A container's children are read when it is expanded.
	/// </summary>
	public class ViewItem : TreeNode
	{
		/// <summary>Creates the node of <paramref name="sdsObject"/>.</summary>
		public ViewItem(Base sdsObject)
			: base(sdsObject.Name)
		{
			SDSObject = sdsObject;
			Reset();
		}

		/// <summary>The model object the node shows.</summary>
		public Base SDSObject { get; private set; }

		/// <summary>Whether the children have been read.</summary>
		internal bool Loaded { get; set; }

		/// <summary>Forgets the children; a container gets a placeholder so that it can be expanded.</summary>
		internal void Reset()
		{
			Collapse();
			Nodes.Clear();
			Loaded = false;
			if (SDSObject.NodeType == Base.eNodeType.CONTAINER)
			{
				Nodes.Add(new TreeNode("..."));
			}
		}
	}
}
