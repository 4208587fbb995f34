using System;
using System.Collections;
using System.Collections.Generic;

namespace GARRETRA.EG.JalraLin.Utilities
{
	/// <summary>
	/// A list that does not keep its items alive: enumerating it yields the items still alive,
	/// in the order they were added, and drops those already collected.
	/// </summary>
	public class WeakReferenceList<T> : IEnumerable<T> where T : class
	{
		private readonly List<WeakReference> m_Items = new List<WeakReference>();

		/// <summary>Adds an item.</summary>
		public void Add(T item)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			m_Items.Add(new WeakReference(item));
		}

		/// <summary>The live items.</summary>
		public IEnumerator<T> GetEnumerator()
		{
			List<T> alive = new List<T>(m_Items.Count);
			m_Items.RemoveAll(delegate(WeakReference r)
			{
				T target = r.Target as T;
				if (target == null)
					return true;
				alive.Add(target);
				return false;
			});
			return alive.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
