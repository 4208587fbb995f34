using System;
using System.Windows.Forms;
using GARRETRA.EG.SDS.Model;

namespace GARRETRA.EG.SDS.Views
{
	/// <summary>
	/// A docked view of the server model: a <see cref="TreeView"/> filling the control.
	/// </summary>
	public abstract class View : UserControl
	{
		/// <summary>
		/// What the server tree shows.
		/// </summary>
		[Flags]
		public enum eFilter
		{
			/// <summary>Servers only.</summary>
			None = 0,
			/// <summary>The servers' libraries.</summary>
			LogLibs = 1,
			/// <summary>The servers' logical services.</summary>
			LogSvcs = 2,
			/// <summary>The servers' components (their files).</summary>
			ServerComponents = 4,
			/// <summary>Hide the connections defined in the repository that are not connected.</summary>
			HideConnectionsNotConnected = 8,
			/// <summary>Hide the log-processing macro libraries.</summary>
			HideLogProcessingMacros = 16
		}

		private readonly TreeView m_Tree;

		/// <summary>Creates the view around <paramref name="tree"/>.</summary>
		protected View(TreeView tree)
		{
			m_Tree = tree;
			m_Tree.Dock = DockStyle.Fill;
			Controls.Add(m_Tree);
		}

		/// <summary>The tree.</summary>
		protected TreeView Tree
		{
			get { return m_Tree; }
		}

		/// <summary>Caption of the messages the view shows.</summary>
		public string ApplicationName
		{
			get { return m_Tree.ApplicationName; }
			set { m_Tree.ApplicationName = value; }
		}

		/// <summary>Whether the view is laid out right to left.</summary>
		public bool Mirrored
		{
			get { return m_Tree.RightToLeftLayout; }
			set
			{
				RightToLeft = value ? RightToLeft.Yes : RightToLeft.No;
				m_Tree.RightToLeftLayout = value;
			}
		}

		/// <summary>Shows <paramref name="items"/> (e.g. the broker's Root: the servers) as the top nodes.</summary>
		public void Display(Collection items)
		{
			m_Tree.Display(items);
		}
	}
}
