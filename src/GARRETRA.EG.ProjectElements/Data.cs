using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using GARRETRA.EG.DataAccess.DataModel;
using GARRETRA.EG.ProjectElements.Services;
using GARRETRA.Shared;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A data set: a local data file, or a member of a server library (file &lt;member&gt;.csv in the
	/// library's folder).
	/// </summary>
	public class Data : Element, ICanBeInputData, ITaskInput, IExportable
	{
		/// <summary>The libref of the temporary library.</summary>
		public const string WorkLibrary = "WORK";

		private DataSourceManager m_Accessor;

		/// <summary>Creates the element (used when reading a project file).</summary>
		protected Data()
		{
		}

		/// <summary>Creates the element for the data the decoder names.</summary>
		public Data(DNADecoder decoder) : base(string.Empty, string.Empty)
		{
			SetDecoder(decoder);
		}

		/// <summary>
		/// Creates a new data set at the path; its file is created with the given column names as first line.
		/// </summary>
		public Data(SaveAsPath path, IEnumerable columns, ProjectCollection project) : base(string.Empty, string.Empty)
		{
			SetDecoder(DecoderFactory.Create(path));
			IsNewData = true;
			if (!string.IsNullOrEmpty(FileName) && !File.Exists(FileName))
			{
				StringBuilder header = new StringBuilder();
				if (columns != null)
				{
					foreach (object column in columns)
					{
						header.Append(header.Length > 0 ? "," : string.Empty).Append(column);
					}
				}
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(FileName));
				File.WriteAllText(FileName, header.ToString() + Environment.NewLine);
			}
		}

		private void SetDecoder(DNADecoder decoder)
		{
			if (decoder == null)
			{
				throw new ArgumentNullException("decoder");
			}
			Decoder = decoder;
			Server = decoder.GetProperty(DNADecoder.eProperties.server);
			Library = decoder.GetProperty(DNADecoder.eProperties.library).ToUpperInvariant();
			string local = decoder.GetProperty(DNADecoder.eProperties.FULLNAME_PC);
			Member = local.Length > 0 ? System.IO.Path.GetFileNameWithoutExtension(local) : decoder.Name;
			FileName = DecoderFactory.GetLocalPath(decoder);
			if (string.IsNullOrEmpty(Label))
			{
				Label = LibrefString;
			}
		}

		/// <summary>Where the data is.</summary>
		public DNADecoder Decoder { get; private set; }

		/// <summary>The name of the server that holds the data; empty for a local file.</summary>
		public string Server { get; private set; }

		/// <summary>The library (libref) of the data; empty for a local file.</summary>
		public string Library { get; private set; }

		/// <summary>The member (data set name).</summary>
		public string Member { get; private set; }

		/// <summary>The local file that holds the data.</summary>
		public string FileName { get; private set; }

		/// <summary>LIBRARY.MEMBER, or the file name of a local file.</summary>
		public string LibrefString => Library.Length > 0 ? Library + "." + Member : (Decoder == null ? Member : Decoder.Name);

		/// <summary>True for data created in this session with the new-data wizard.</summary>
		public bool IsNewData { get; private set; }

		/// <summary>True for data in the temporary (WORK) library.</summary>
		public bool IsTemporary => string.Equals(Library, WorkLibrary, StringComparison.OrdinalIgnoreCase);

		/// <summary>Data.</summary>
		public override ElementType Type => ElementType.Data;

		/// <summary>The data image.</summary>
		protected override Images.IMAGEID IconID => Images.IMAGEID.GARRETRA_16X16_DATA;

		/// <summary>True when the data file exists.</summary>
		public bool Exists()
		{
			return !string.IsNullOrEmpty(FileName) && File.Exists(FileName);
		}

		/// <summary>The member; the library is returned in libName.</summary>
		public string GetLibraryAndMember(out string libName)
		{
			libName = Library;
			return Member;
		}

		/// <summary>True when the data is the given member of the given library of the given server.</summary>
		internal bool IsAt(string server, string library, string member)
		{
			return string.Equals(Server, server ?? string.Empty, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(Library, library ?? string.Empty, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(Member, member ?? string.Empty, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>True when the other element stands for the same data.</summary>
		public bool IsSameData(Data other)
		{
			return IsSameData((ICanBeInputData)other);
		}

		/// <summary>True when the other item stands for the same data.</summary>
		public bool IsSameData(ICanBeInputData other)
		{
			Data data = other as Data;
			if (data != null && !string.IsNullOrEmpty(FileName) && !string.IsNullOrEmpty(data.FileName))
			{
				return string.Equals(System.IO.Path.GetFullPath(FileName), System.IO.Path.GetFullPath(data.FileName), StringComparison.OrdinalIgnoreCase);
			}
			return other != null && IsAt(other.Server, other.Library, other.Member);
		}

		#region Data access

		/// <summary>True while a view reads the data.</summary>
		public bool IsOpen => m_Accessor != null;

		/// <summary>The reader of the data.</summary>
		public object DataModel => m_Accessor ?? new DataSourceManager(Decoder);

		/// <summary>Opens the data for reading and returns its reader.</summary>
		public object GetOpenDataAccessor()
		{
			if (m_Accessor == null)
			{
				m_Accessor = new DataSourceManager(Decoder);
			}
			return m_Accessor;
		}

		/// <summary>
		/// Before the data is overwritten: when a view reads it, asks the user whether it may be closed;
		/// false when the user says no.
		/// </summary>
		public bool ProtectAccessor()
		{
			if (m_Accessor == null)
			{
				return true;
			}
			string text = string.Format("The data '{0}' is open. Close it so that it can be overwritten?", Label);
			if (MessageBox.Show(text, Label, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
			{
				return false;
			}
			m_Accessor = null;
			OnUpdateView(EventArgs.Empty);
			return true;
		}

		/// <summary>Closes the data (the view that read it was closed).</summary>
		public void CloseDataAccessor()
		{
			m_Accessor = null;
		}

		#endregion

		#region Export

		/// <summary>Data can be opened in a spreadsheet.</summary>
		public override bool CanSendToExcel => true;

		/// <summary>csv.</summary>
		public string DefaultExtension => "csv";

		/// <summary>The member with the extension.</summary>
		public string DefaultFileName => Member + "." + DefaultExtension;

		/// <summary>Copies the data file to the path.</summary>
		/// <exception cref="FileNotFoundException">The data does not exist.</exception>
		public void Export(SaveAsPath path)
		{
			if (path == null || path.fileInfo == null)
			{
				throw new ArgumentNullException("path");
			}
			if (!Exists())
			{
				throw new FileNotFoundException(string.Format("The data '{0}' does not exist.", Label), FileName);
			}
			File.Copy(FileName, path.fileInfo.FullName, true);
		}

		#endregion

		/// <summary>Writes where the data is.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("DNA", Decoder.ToString());
			base.WriteXml(writer);
		}

		/// <summary>Reads where the data is.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			SetDecoder(new DNADecoder(ReadAttribute(node, "DNA", string.Empty)));
		}
	}
}
