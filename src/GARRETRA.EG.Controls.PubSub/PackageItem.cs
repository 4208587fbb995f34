using System;
using System.Collections.Generic;
using System.Xml;

namespace GARRETRA.EG.Controls.PubSub
{
	/// <summary>
	/// One item of a publish package: a file, a data set, a stored process or a report content,
	/// with the files that must travel with it.
	/// </summary>
	public class PackageItem
	{
		/// <summary>
		/// The kind of an item.
		/// </summary>
		public enum eItemTypes
		{
			/// <summary>A report content (.srx).</summary>
			Content,
			/// <summary>A data set (LIBREF.MEMBER).</summary>
			Dataset,
			/// <summary>A stored process.</summary>
			StoredProcess,
			/// <summary>Any file.</summary>
			File,
			/// <summary>A graph.</summary>
			Graph_File,
			/// <summary>An HTML result.</summary>
			HTML_File,
			/// <summary>A listing.</summary>
			List_File,
			/// <summary>A PDF result.</summary>
			PDF_File
		}

		/// <summary>
		/// Where an item's source lives.
		/// </summary>
		public enum eOrigin
		{
			/// <summary>A file on this computer.</summary>
			Local,
			/// <summary>A data set on a server.</summary>
			Data,
			/// <summary>A stored process.</summary>
			Stp
		}

		private readonly List<PackageItem> m_Companions = new List<PackageItem>();

		/// <summary>
		/// Creates an item.
		/// </summary>
		/// <param name="source">The file path, data set (LIBREF.MEMBER) or stored process name.</param>
		/// <param name="label">The name the item is published under.</param>
		public PackageItem(string source, string label, eItemTypes itemType, eOrigin origin)
		{
			if (string.IsNullOrEmpty(source))
				throw new ArgumentException("A package item needs a source.", "source");
			this.Source = source;
			this.Label = string.IsNullOrEmpty(label) ? source : label;
			this.ItemType = itemType;
			this.Origin = origin;
		}

		/// <summary>
		/// The file path, data set (LIBREF.MEMBER) or stored process name.
		/// </summary>
		public string Source { get; private set; }

		/// <summary>
		/// The name the item is published under.
		/// </summary>
		public string Label { get; private set; }

		/// <summary>
		/// The kind of the item.
		/// </summary>
		public eItemTypes ItemType { get; private set; }

		/// <summary>
		/// Where the source lives.
		/// </summary>
		public eOrigin Origin { get; private set; }

		/// <summary>
		/// The ID of the project element the item comes from, if any.
		/// </summary>
		public string ProjectItemReference { get; set; }

		/// <summary>
		/// The files that travel with the item (images of an HTML page, ...).
		/// </summary>
		public IList<PackageItem> CompanionItems
		{
			get { return this.m_Companions.AsReadOnly(); }
		}

		/// <summary>
		/// Adds a file that travels with this item.
		/// </summary>
		public PackageItem AddCompanionItem(string source, eItemTypes itemType, eOrigin origin)
		{
			PackageItem companion = new PackageItem(source, System.IO.Path.GetFileName(source), itemType, origin);
			this.m_Companions.Add(companion);
			return companion;
		}

		internal void Write(XmlWriter writer)
		{
			writer.WriteStartElement("Item");
			writer.WriteAttributeString("Source", this.Source);
			writer.WriteAttributeString("Label", this.Label);
			writer.WriteAttributeString("Type", this.ItemType.ToString());
			writer.WriteAttributeString("Origin", this.Origin.ToString());
			if (this.ProjectItemReference != null)
				writer.WriteAttributeString("Reference", this.ProjectItemReference);
			foreach (PackageItem companion in this.m_Companions)
				companion.Write(writer);
			writer.WriteEndElement();
		}

		internal static PackageItem Read(XmlElement node)
		{
			PackageItem item = new PackageItem(node.GetAttribute("Source"), node.GetAttribute("Label"),
				(eItemTypes)Enum.Parse(typeof(eItemTypes), node.GetAttribute("Type")),
				(eOrigin)Enum.Parse(typeof(eOrigin), node.GetAttribute("Origin")));
			if (node.HasAttribute("Reference"))
				item.ProjectItemReference = node.GetAttribute("Reference");
			foreach (XmlElement child in node.SelectNodes("Item"))
				item.m_Companions.Add(Read(child));
			return item;
		}
	}
}
