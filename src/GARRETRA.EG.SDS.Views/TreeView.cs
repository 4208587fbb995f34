using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GARRETRA.EG.SDS.Model;
using log4net;

namespace GARRETRA.EG.SDS.Views
{
	/// <summary>
	/// A tree of server-model objects. Expanding a server connects it; opening a leaf (double-click, Enter)
	/// raises <see cref="ItemOpened"/>; a right-click raises <see cref="ContextMenuInvoked"/> before the menu
	/// opens; a data set dropped on a library is copied through <see cref="Broker.DatasetCopy"/>.
	/// </summary>
	public class TreeView : System.Windows.Forms.TreeView
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(TreeView));

		/// <summary>Creates the empty tree.</summary>
		public TreeView()
		{
			Filter = View.eFilter.LogLibs | View.eFilter.ServerComponents;
			HideSelection = false;
			AllowDrop = true;
		}

		/// <summary>Raised when a leaf is opened.</summary>
		public event EventHandler<ViewEventArgs> ItemOpened;

		/// <summary>Raised before the context menu opens; handlers may add items to it.</summary>
		public event EventHandler<ViewEventArgs> ContextMenuInvoked;

		/// <summary>Raised when reading or connecting fails; without a handler, the error is shown.</summary>
		public event EventHandler<ViewEventArgs> ErrorOccurred;

		/// <summary>What a server node shows.</summary>
		public View.eFilter Filter { get; set; }

		/// <summary>Caption of the messages the tree shows.</summary>
		public string ApplicationName { get; set; }

		/// <summary>Which objects are shown (all when null).</summary>
		internal Predicate<Base> ItemFilter { get; set; }

		/// <summary>The selected items.</summary>
		public IList<ViewItem> SelectedItems
		{
			get
			{
				List<ViewItem> items = new List<ViewItem>();
				ViewItem item = SelectedNode as ViewItem;
				if (item != null)
				{
					items.Add(item);
				}
				return items;
			}
		}

		/// <summary>Shows <paramref name="items"/> as the top nodes.</summary>
		public void Display(Collection items)
		{
			BeginUpdate();
			try
			{
				Nodes.Clear();
				AddItems(Nodes, items);
			}
			finally
			{
				EndUpdate();
			}
		}

		/// <summary>Reads a node's children when it is first expanded (connecting a server first).</summary>
		protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
		{
			ViewItem item = e.Node as ViewItem;
			if (item != null && !item.Loaded)
			{
				Cursor old = Cursor.Current;
				try
				{
					Cursor.Current = Cursors.WaitCursor;
					Connectable server = item.SDSObject as Connectable;
					if (server != null)
					{
						server.Connect();
					}
					Collection children = item.SDSObject.Children;
					item.Nodes.Clear();
					AddItems(item.Nodes, children);
					item.Loaded = true;
				}
				catch (Exception ex)
				{
					e.Cancel = true;
					OnError(item.SDSObject, ex);
				}
				finally
				{
					Cursor.Current = old;
				}
			}
			base.OnBeforeExpand(e);
		}

		/// <summary>Opens a leaf on double-click.</summary>
		protected override void OnNodeMouseDoubleClick(TreeNodeMouseClickEventArgs e)
		{
			base.OnNodeMouseDoubleClick(e);
			Open(e.Node as ViewItem);
		}

		/// <summary>Opens the selected leaf on Enter.</summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Enter)
			{
				Open(SelectedNode as ViewItem);
			}
		}

		/// <summary>Selects the node and shows its context menu on a right-click.</summary>
		protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
		{
			base.OnNodeMouseClick(e);
			ViewItem item = e.Node as ViewItem;
			if (e.Button != MouseButtons.Right || item == null)
			{
				return;
			}
			SelectedNode = item;
			ContextMenuStrip menu = new ContextMenuStrip();
			menu.Items.Add("Refresh", null, delegate { item.Reset(); item.Expand(); });
			Connectable server = item.SDSObject as Connectable;
			if (server != null)
			{
				menu.Items.Add(server.IsConnected ? "Disconnect" : "Connect", null, delegate { ToggleConnection(item, server); });
			}
			EventHandler<ViewEventArgs> handler = ContextMenuInvoked;
			if (handler != null)
			{
				handler(this, new ViewEventArgs(item.SDSObject, menu, null));
			}
			menu.Closed += delegate { BeginInvoke(new MethodInvoker(menu.Dispose)); };
			menu.Show(this, e.Location);
		}

		/// <summary>Starts dragging a data set (to a library, or to the project as its DNADecoder).</summary>
		protected override void OnItemDrag(ItemDragEventArgs e)
		{
			base.OnItemDrag(e);
			ViewItem item = e.Item as ViewItem;
			if (item != null && item.SDSObject is LibraryMember)
			{
				DataObject data = new DataObject(item);
				data.SetData(new GARRETRA.Shared.DNADecoder(item.SDSObject.DNA));
				DoDragDrop(data, DragDropEffects.Copy);
			}
		}

		/// <summary>Accepts a data set over a library.</summary>
		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);
			e.Effect = DropTarget(e) != null && e.Data.GetDataPresent(typeof(ViewItem)) ? DragDropEffects.Copy : DragDropEffects.None;
		}

		/// <summary>Copies a data set dropped on a library.</summary>
		protected override void OnDragDrop(DragEventArgs e)
		{
			base.OnDragDrop(e);
			ViewItem target = DropTarget(e);
			ViewItem source = e.Data.GetData(typeof(ViewItem)) as ViewItem;
			IDatasetCopy copy = new Broker().DatasetCopy;
			if (target == null || source == null || copy == null)
			{
				return;
			}
			try
			{
				copy.SourceDNA = source.SDSObject.DNA;
				copy.DestDNA = target.SDSObject.DNA;
				if (copy.IsData)
				{
					copy.Copy();
					target.Reset();
					target.Expand();
				}
			}
			catch (Exception ex)
			{
				OnError(source.SDSObject, ex);
			}
		}

		private ViewItem DropTarget(DragEventArgs e)
		{
			ViewItem target = GetNodeAt(PointToClient(new System.Drawing.Point(e.X, e.Y))) as ViewItem;
			return target != null && target.SDSObject is Library ? target : null;
		}

		private void Open(ViewItem item)
		{
			EventHandler<ViewEventArgs> handler = ItemOpened;
			if (item != null && item.SDSObject.NodeType == Base.eNodeType.LEAF && handler != null)
			{
				handler(this, new ViewEventArgs(item.SDSObject, null, null));
			}
		}

		private void ToggleConnection(ViewItem item, Connectable server)
		{
			try
			{
				if (server.IsConnected)
				{
					if (server.Disconnect())
					{
						item.Reset();
					}
				}
				else
				{
					item.Expand();
				}
			}
			catch (Exception ex)
			{
				OnError(server, ex);
			}
		}

		private void AddItems(TreeNodeCollection nodes, Collection items)
		{
			foreach (Base item in items)
			{
				if (Shows(item))
				{
					nodes.Add(new ViewItem(item));
				}
			}
		}

		private bool Shows(Base item)
		{
			if (ItemFilter != null)
			{
				return ItemFilter(item);
			}
			if (item is Library)
			{
				return (Filter & View.eFilter.LogLibs) != 0;
			}
			return !(item is Folder && item.Parent is Server) || (Filter & View.eFilter.ServerComponents) != 0;
		}

		private void OnError(Base item, Exception ex)
		{
			_logger.Error("SDS tree: " + item.Name, ex);
			EventHandler<ViewEventArgs> handler = ErrorOccurred;
			if (handler != null)
			{
				handler(this, new ViewEventArgs(item, null, ex));
			}
			else
			{
				MessageBox.Show(this, ex.Message, ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
	}
}
