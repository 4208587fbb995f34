using System;
using GARRETRA.EG.SDS.Model;

namespace GARRETRA.EG.SDS.Views
{
	/// <summary>
	/// The GARRETRA folders view: the folders of the metadata repository with the stored processes, data sets,
	/// projects, cubes and (when enabled) information maps they hold.
	/// </summary>
	public class FilteredTreeViewCtl : View
	{
		private static readonly string[] s_SpecialFolders = { "System", "Products" };
		private readonly bool m_EnableInfoMaps;

		/// <summary>
		/// Creates the (empty) view; <see cref="View.Display"/> fills it.
		/// </summary>
		/// <param name="enableInfoMaps">Show information maps.</param>
		/// <param name="reportsFromOMFolders">Show the reports kept in folders (the model holds no report objects).</param>
		public FilteredTreeViewCtl(bool enableInfoMaps, bool reportsFromOMFolders)
			: base(new TreeView())
		{
			m_EnableInfoMaps = enableInfoMaps;
			Tree.ItemFilter = Accept;
		}

		/// <summary>Raised when an item is opened (sender: the tree).</summary>
		public event EventHandler<ViewEventArgs> ItemOpened
		{
			add { Tree.ItemOpened += value; }
			remove { Tree.ItemOpened -= value; }
		}

		/// <summary>Raised before the context menu opens (sender: the tree).</summary>
		public event EventHandler<ViewEventArgs> ContextMenuInvoked
		{
			add { Tree.ContextMenuInvoked += value; }
			remove { Tree.ContextMenuInvoked -= value; }
		}

		/// <summary>Raised when reading the repository fails (sender: the tree).</summary>
		public event EventHandler<ViewEventArgs> ErrorOccurred
		{
			add { Tree.ErrorOccurred += value; }
			remove { Tree.ErrorOccurred -= value; }
		}

		/// <summary>Whether the repository's own top folders (System, Products) are shown.</summary>
		public bool ShowSpecialOMContent { get; set; }

		private bool Accept(Base item)
		{
			if (item is OMFolder)
			{
				return ShowSpecialOMContent || item.Parent != null || Array.IndexOf(s_SpecialFolders, item.Name) < 0;
			}
			return item is StoredProcess || item is OMDataset || item is EGProject || item is OlapCube
				|| (item is InformationMap && m_EnableInfoMaps);
		}
	}
}
