// Stand-in for the maker's GARRETRA.Shared library: MRU, a most-recently-used list of files (project or program descriptors).
using System;
using System.Collections.Generic;
using System.IO;

namespace GARRETRA.Shared
{
	/// <summary>
	/// The recently used files, most recent first, at most <see cref="MaxItems"/>; kept in a file
	/// (one descriptor string per line) by <see cref="Serialize"/> and <see cref="DeSerialize"/>.
	/// </summary>
	public class MRU
	{
		private readonly List<DNADecoder> m_Items = new List<DNADecoder>();
		private int m_MaxItems = 4;

		/// <summary>The largest number of entries kept (at least 1); lowering it drops the oldest.</summary>
		public int MaxItems
		{
			get { return m_MaxItems; }
			set
			{
				m_MaxItems = Math.Max(1, value);
				Trim();
			}
		}

		/// <summary>The number of entries.</summary>
		public int Count
		{
			get { return m_Items.Count; }
		}

		/// <summary>The entries, most recent first.</summary>
		public DNADecoder[] FileList
		{
			get { return m_Items.ToArray(); }
		}

		/// <summary>Puts the file first (moving it when it is already listed).</summary>
		public void Add(DNADecoder decoder)
		{
			if (decoder == null)
			{
				return;
			}
			m_Items.Remove(decoder);
			m_Items.Insert(0, decoder);
			Trim();
		}

		/// <summary>Takes the file off the list.</summary>
		public void Remove(DNADecoder decoder)
		{
			m_Items.Remove(decoder);
		}

		/// <summary>Empties the list.</summary>
		public void Clear()
		{
			m_Items.Clear();
		}

		/// <summary>Writes the list to the file.</summary>
		public void Serialize(FileInfo file)
		{
			List<string> lines = new List<string>();
			foreach (DNADecoder item in m_Items)
			{
				lines.Add(item.ToString());
			}
			File.WriteAllLines(file.FullName, lines.ToArray());
		}

		/// <summary>Replaces the list by the one in the file; unreadable lines are skipped.</summary>
		public void DeSerialize(FileInfo file)
		{
			m_Items.Clear();
			foreach (string line in File.ReadAllLines(file.FullName))
			{
				try
				{
					DNADecoder decoder = new DNADecoder(line.Trim());
					if (!m_Items.Contains(decoder))
					{
						m_Items.Add(decoder);
					}
				}
				catch (ArgumentException)
				{
				}
			}
			Trim();
		}

		private void Trim()
		{
			if (m_Items.Count > m_MaxItems)
			{
				m_Items.RemoveRange(m_MaxItems, m_Items.Count - m_MaxItems);
			}
		}
	}
}
