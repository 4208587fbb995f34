using System;
using System.Collections.Generic;
using System.Xml;

namespace GARRETRA.EG.Controls.PubSub
{
	/// <summary>
	/// The set of items a publisher publishes; ReportPackage and LDAPPackage are its two kinds.
	/// </summary>
	public abstract class PublishPackage
	{
		private readonly List<PackageItem> m_Items = new List<PackageItem>();

		/// <summary>
		/// Creates an empty package of the given publisher.
		/// </summary>
		protected PublishPackage(Publisher publisher)
		{
			if (publisher == null)
				throw new ArgumentNullException("publisher");
			this.Publisher = publisher;
		}

		/// <summary>
		/// The publisher the package belongs to.
		/// </summary>
		public Publisher Publisher { get; private set; }

		/// <summary>
		/// The package's items, in the order they were added.
		/// </summary>
		public IList<PackageItem> Items
		{
			get { return this.m_Items.AsReadOnly(); }
		}

		/// <summary>
		/// Adds an item; an item of the same source and type replaces the one already there.
		/// </summary>
		public PackageItem AddItem(string source, string label, PackageItem.eItemTypes itemType, PackageItem.eOrigin origin)
		{
			PackageItem item = new PackageItem(source, label, itemType, origin);
			int index = this.m_Items.FindIndex(i => i.ItemType == itemType
				&& string.Equals(i.Source, source, StringComparison.OrdinalIgnoreCase));
			if (index >= 0)
				this.m_Items[index] = item;
			else
				this.m_Items.Add(item);
			return item;
		}

		/// <summary>
		/// Removes an item; false when it is not in the package.
		/// </summary>
		public bool RemoveItem(PackageItem item)
		{
			return this.m_Items.Remove(item);
		}

		internal virtual void Write(XmlWriter writer)
		{
			foreach (PackageItem item in this.m_Items)
				item.Write(writer);
		}

		internal virtual void Read(XmlElement node)
		{
			foreach (XmlElement child in node.SelectNodes("Item"))
				this.m_Items.Add(PackageItem.Read(child));
		}
	}
}
