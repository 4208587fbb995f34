using System.Drawing;
using System.Xml;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A shortcut in a process flow to another element of the project (data, a task, a file, a map).
	/// </summary>
	public class ShortCutToElement : Element
	{
		private Element m_Reference;

		/// <summary>Creates the element (used when reading a project file).</summary>
		protected ShortCutToElement()
		{
		}

		/// <summary>Creates a shortcut to the element, in the given container.</summary>
		public ShortCutToElement(Element reference, string container) : base(reference == null ? string.Empty : reference.Label, container)
		{
			m_Reference = reference;
			ReferenceID = reference == null ? string.Empty : reference.ID;
		}

		/// <summary>The ID of the element the shortcut points to.</summary>
		public string ReferenceID { get; private set; }

		/// <summary>The element the shortcut points to; null when it is gone.</summary>
		public Element ReferenceElement
		{
			get
			{
				if (Project != null)
				{
					Element element = Project.GetElement(ReferenceID);
					if (element != null)
					{
						return element;
					}
				}
				return m_Reference != null && !m_Reference.IsDisposed ? m_Reference : null;
			}
		}

		/// <summary>The label of the element pointed to.</summary>
		public override string Label
		{
			get
			{
				Element reference = ReferenceElement;
				return reference != null ? reference.Label : base.Label;
			}
			set { base.Label = value; }
		}

		/// <summary>A shortcut.</summary>
		public override ElementType Type => ElementType.ShortCutToElement;

		/// <summary>The icon of the element pointed to.</summary>
		public override Icon IconSmall
		{
			get
			{
				Element reference = ReferenceElement;
				return reference != null ? reference.IconSmall : base.IconSmall;
			}
		}

		/// <summary>Writes the ID of the element pointed to.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("Reference", ReferenceID);
			base.WriteXml(writer);
		}

		/// <summary>Reads the ID of the element pointed to.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			ReferenceID = ReadAttribute(node, "Reference", string.Empty);
		}
	}
}
