// Stand-in for the maker's GARRETRA.Shared library: FileSaveDialog, the program's dialog for choosing where to save
// (this computer, a server folder or library, the metadata folders).
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Forms;
using GARRETRA.Shared.FileSelectionDialogs.Filespaces;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;

namespace GARRETRA.Shared.FileSelectionDialogs
{
	/// <summary>
	/// The save dialog: the user chooses a location and a name; <see cref="SaveAsPath"/> says where to save.
	/// </summary>
	public class FileSaveDialog : FileDialogBase
	{
		private readonly ComboBox m_OpenAs = new ComboBox();
		private Filespace m_SaveFilespace;
		private DNADecoder m_SaveLocation;
		private string m_LocalFolder;

		/// <summary>Creates the dialog; <paramref name="settingsFile"/> keeps the remembered locations.</summary>
		public FileSaveDialog(string settingsFile)
			: base(settingsFile)
		{
			m_OpenAs.DropDownStyle = ComboBoxStyle.DropDownList;
			AddRow("Open as:", m_OpenAs);
			m_OpenAs.Enabled = false;
		}

		/// <summary>Whether the extension of the chosen file type is added to a name without one.</summary>
		public bool AddExtension { get; set; }

		/// <summary>The text of the name box.</summary>
		public string FileNameControlText
		{
			get { return m_FileName.Text; }
			set { m_FileName.Text = value ?? string.Empty; }
		}

		/// <summary>The chosen "Open as" entry (0 when there are none).</summary>
		public int OpenAsIndex
		{
			get { return Math.Max(0, m_OpenAs.SelectedIndex); }
		}

		/// <summary>Sets the "Open as" entries; null hides the choice.</summary>
		public void SetOpenAsStrings(Collection<string> openAsStrings)
		{
			m_OpenAs.Items.Clear();
			m_OpenAs.Enabled = openAsStrings != null && openAsStrings.Count > 0;
			if (m_OpenAs.Enabled)
			{
				foreach (string s in openAsStrings)
				{
					m_OpenAs.Items.Add(s);
				}
				m_OpenAs.SelectedIndex = 0;
			}
		}

		/// <summary>Where to save: the chosen location and the name box (with the extension added); null before a choice.</summary>
		public SaveAsPath SaveAsPath
		{
			get
			{
				string name = NameWithExtension();
				if (name.Length == 0)
				{
					return null;
				}
				if (m_LocalFolder != null)
				{
					return new SaveAsPath(new FileInfo(Path.Combine(m_LocalFolder, name)));
				}
				return m_SaveFilespace == null ? null : m_SaveFilespace.GetSaveAsPath(m_SaveLocation, name);
			}
		}

		/// <summary>Shows the system's save dialog.</summary>
		protected override bool RunLocal(IWin32Window owner, LocalFilespace local)
		{
			using (SaveFileDialog dlg = new SaveFileDialog())
			{
				dlg.Title = Title;
				dlg.Filter = Filter ?? string.Empty;
				dlg.FilterIndex = FilterIndex + 1;
				dlg.AddExtension = AddExtension;
				dlg.OverwritePrompt = true;
				dlg.FileName = FileNameControlText;
				dlg.InitialDirectory = InitialLocalFolder ?? string.Empty;
				while (dlg.ShowDialog(owner) == DialogResult.OK)
				{
					string file = Path.GetFullPath(dlg.FileName);
					FilterIndex = dlg.FilterIndex - 1;
					m_LocalFolder = Path.GetDirectoryName(file);
					FileNameControlText = Path.GetFileName(file);
					SetCurrentLocation(local, new DNADecoder(m_LocalFolder));
					if (RaiseFileOk())
					{
						return true;
					}
				}
				m_LocalFolder = null;
				return false;
			}
		}

		/// <summary>Takes the location and the name when the location can hold it.</summary>
		protected override bool Accept(Filespace filespace, DNADecoder location, System.Collections.Generic.List<DNADecoder> selected)
		{
			m_LocalFolder = null;
			m_SaveFilespace = filespace;
			m_SaveLocation = location;
			if (SaveAsPath != null)
			{
				return true;
			}
			MessageBox.Show(this, "Enter a name and choose a folder or library to save in.", Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
			return false;
		}

		private string NameWithExtension()
		{
			string name = FileNameControlText.Trim();
			if (name.Length == 0 || !AddExtension || Path.HasExtension(name))
			{
				return name;
			}
			string[] parts = (Filter ?? string.Empty).Split('|');
			int at = 2 * FilterIndex + 1;
			string pattern = at < parts.Length ? parts[at].Split(';')[0].Trim() : string.Empty;
			string extension = pattern.StartsWith("*.", StringComparison.Ordinal) && pattern.IndexOf('*', 1) < 0 ? pattern.Substring(1) : string.Empty;
			return name + extension;
		}
	}
}
