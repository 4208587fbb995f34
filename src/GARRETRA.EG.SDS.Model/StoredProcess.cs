using System;
using System.Xml.Linq;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// A stored process registered in a folder of the metadata repository: its code and the server it runs on.
	/// </summary>
	public class StoredProcess : MetadataObject
	{
		private string m_Code;

		internal StoredProcess(string name, OMFolder folder, string code, string server)
			: base(name, folder, OMFolder.StoredProcessType)
		{
			m_Code = code;
			ServerName = server ?? string.Empty;
		}

		/// <summary>The program the stored process runs; setting it writes it to the repository.</summary>
		public string Code
		{
			get { return m_Code; }
			set
			{
				((OMFolder)Parent).AddStoredProcess(Name, value, ServerName);
				m_Code = value;
			}
		}

		/// <summary>The name of the server the stored process runs on.</summary>
		public string ServerName { get; private set; }

		/// <summary>What the repository keeps of it: &lt;StoredProcess server="..."&gt;code&lt;/StoredProcess&gt;.</summary>
		internal string Content
		{
			get { return new XElement("StoredProcess", new XAttribute("server", ServerName), m_Code ?? string.Empty).ToString(); }
		}

		/// <summary>The stored process the repository keeps as <paramref name="content"/> (see <see cref="Content"/>).</summary>
		internal static StoredProcess Read(string name, OMFolder folder, string content)
		{
			XElement sp = XElement.Parse(content);
			return new StoredProcess(name, folder, sp.Value, (string)sp.Attribute("server"));
		}
	}
}
