using System;
using System.Xml;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// A data set of a library: the file &lt;Name&gt;.csv in the library's folder.
	/// </summary>
	public class LibraryMember : Base
	{
		internal LibraryMember(string name, Library library)
			: base(name, library)
		{
		}

		/// <summary>The library that holds the data set.</summary>
		public Library Library
		{
			get { return (Library)Parent; }
		}

		/// <summary>The data set's file.</summary>
		public string FullPath
		{
			get { return System.IO.Path.Combine(Library.Path, Name + Library.DataSetExtension); }
		}

		/// <summary>DNA type of a data set.</summary>
		protected internal override string DNAType
		{
			get { return DataSetType; }
		}

		/// <summary>Writes the library and the file.</summary>
		protected override void WriteDNA(XmlWriter writer)
		{
			writer.WriteElementString("Library", Library.Name);
			writer.WriteElementString("FullPath", FullPath);
		}
	}
}
