using System.Xml;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A link (arrow) of a process flow from one element to another, e.g. from data to the task that
	/// reads it. A condition may control whether the element at its end runs.
	/// </summary>
	public class Link : Element
	{
		/// <summary>Creates the element (used when reading a project file).</summary>
		protected Link()
		{
		}

		/// <summary>Creates a link between the elements with the given IDs, in the given container.</summary>
		public Link(string fromID, string toID, string container) : base(string.Empty, container)
		{
			FromID = fromID;
			ToID = toID;
		}

		/// <summary>The ID of the element the link starts at.</summary>
		public string FromID { get; private set; }

		/// <summary>The ID of the element the link ends at.</summary>
		public string ToID { get; private set; }

		/// <summary>A condition (link).</summary>
		public override ElementType Type => ElementType.Condition;

		/// <summary>Writes the ends.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("From", FromID);
			writer.WriteAttributeString("To", ToID);
			base.WriteXml(writer);
		}

		/// <summary>Reads the ends.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			FromID = ReadAttribute(node, "From", string.Empty);
			ToID = ReadAttribute(node, "To", string.Empty);
		}
	}
}
