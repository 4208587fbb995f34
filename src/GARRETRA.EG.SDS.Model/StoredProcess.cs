using System;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// A stored process registered in a folder of the metadata repository.
	/// </summary>
	public class StoredProcess : MetadataObject
	{
		private string m_Code;

		internal StoredProcess(string name, OMFolder folder, string code)
			: base(name, folder, OMFolder.StoredProcessType)
		{
			m_Code = code;
		}

		/// <summary>The program the stored process runs; setting it writes it to the repository.</summary>
		public string Code
		{
			get { return m_Code; }
			set
			{
				((OMFolder)Parent).AddStoredProcess(Name, value);
				m_Code = value;
			}
		}
	}
}
