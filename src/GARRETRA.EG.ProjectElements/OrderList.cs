using System.Collections.Generic;
using System.Xml;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// An ordered list of runnable elements of the project, run one after the other in that order.
	/// </summary>
	public class OrderList : Element
	{
		private readonly List<string> m_ItemIDs = new List<string>();

		/// <summary>Creates the element (used when reading a project file).</summary>
		protected OrderList()
		{
		}

		/// <summary>Creates an empty list in the given container.</summary>
		public OrderList(string label, string container) : base(label, container)
		{
		}

		/// <summary>An ordered list.</summary>
		public override ElementType Type => ElementType.ORDEREDLIST;

		/// <summary>The ordered-list image.</summary>
		protected override Images.IMAGEID IconID => Images.IMAGEID.GARRETRA_16X16_ORDERED_LIST;

		/// <summary>The IDs of the listed elements, in running order.</summary>
		public List<string> ItemIDs => m_ItemIDs;

		/// <summary>The listed elements that can run, in order.</summary>
		public ProcessObject[] GetProcessList()
		{
			List<ProcessObject> list = new List<ProcessObject>();
			if (Project != null)
			{
				foreach (string id in m_ItemIDs)
				{
					IRunnable runnable = Project.GetElement(id) as IRunnable;
					if (runnable != null)
					{
						list.Add(new ProcessObject(runnable, Project));
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>Writes the listed IDs.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			foreach (string id in m_ItemIDs)
			{
				writer.WriteStartElement("Item");
				writer.WriteAttributeString("ID", id);
				writer.WriteEndElement();
			}
		}

		/// <summary>Reads the listed IDs.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			m_ItemIDs.Clear();
			foreach (XmlNode child in node.ChildNodes)
			{
				if (child.Name == "Item")
				{
					m_ItemIDs.Add(ReadAttribute(child, "ID", string.Empty));
				}
			}
		}
	}
}
