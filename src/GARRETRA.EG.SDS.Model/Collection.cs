using System;
using System.Collections;
using System.Collections.Generic;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// A list of model objects that can be enumerated and looked up by name.
	/// </summary>
	public class Collection : IEnumerable
	{
		private readonly List<Base> m_Items = new List<Base>();
		private readonly StringComparer m_Comparer;

		/// <summary>Creates an empty collection whose names are compared without case.</summary>
		public Collection()
			: this(StringComparer.OrdinalIgnoreCase)
		{
		}

		/// <summary>Creates an empty collection whose names are compared with <paramref name="comparer"/>.</summary>
		public Collection(StringComparer comparer)
		{
			m_Comparer = comparer;
		}

		/// <summary>Number of objects.</summary>
		public int Count
		{
			get { lock (m_Items) { return m_Items.Count; } }
		}

		/// <summary>The object named <paramref name="name"/>, or null.</summary>
		public Base this[string name]
		{
			get { return GetByName(name); }
		}

		/// <summary>The object at <paramref name="index"/>.</summary>
		public Base this[int index]
		{
			get { lock (m_Items) { return m_Items[index]; } }
		}

		/// <summary>Whether an object named <paramref name="name"/> is in the collection.</summary>
		public bool Contains(string name)
		{
			return GetByName(name) != null;
		}

		/// <summary>The object named <paramref name="name"/>, or null.</summary>
		public Base GetByName(string name)
		{
			if (name == null)
			{
				return null;
			}
			lock (m_Items)
			{
				return m_Items.Find(b => m_Comparer.Equals(b.Name, name));
			}
		}

		/// <summary>Enumerates a snapshot of the objects.</summary>
		public IEnumerator GetEnumerator()
		{
			lock (m_Items)
			{
				return m_Items.ToArray().GetEnumerator();
			}
		}

		internal void Add(Base item)
		{
			lock (m_Items)
			{
				m_Items.Add(item);
			}
		}

		internal void Clear()
		{
			lock (m_Items)
			{
				m_Items.Clear();
			}
		}
	}
}
