// Stand-in for the maker's GARRETRA.Shared library: FileOpenDialog, the program's dialog for choosing files and data
// on this computer, on the servers, in the metadata folders or in the project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using GARRETRA.Shared.FileSelectionDialogs.Filespaces;

namespace GARRETRA.Shared.FileSelectionDialogs
{
	/// <summary>
	/// The open dialog: the user chooses one or more items; <see cref="SelectedDNADecoders"/> describes them.
	/// </summary>
	public class FileOpenDialog : FileDialogBase
	{
		/// <summary>Creates the dialog; <paramref name="settingsFile"/> keeps the remembered locations.</summary>
		public FileOpenDialog(string settingsFile)
			: base(settingsFile)
		{
			SelectedDNADecoders = new List<DNADecoder>();
		}

		/// <summary>Whether several items may be chosen.</summary>
		public bool AllowMultipleSelection { get; set; }

		/// <summary>Whether the column information shows labels instead of names.</summary>
		public bool UseLabelsForVariableNames { get; set; }

		/// <summary>Whether the column information is sorted by name.</summary>
		public bool DisplayVariablesInAlphaOrder { get; set; }

		/// <summary>Asks for the columns of the selected data item, to show them under the list.</summary>
		public event EventHandler<ColumnInformationEventArgs> GetColumnInformation;

		/// <summary>The chosen items.</summary>
		public List<DNADecoder> SelectedDNADecoders { get; private set; }

		/// <summary>The first chosen item, or null.</summary>
		public DNADecoder SelectedDNADecoder
		{
			get { return SelectedDNADecoders.Count > 0 ? SelectedDNADecoders[0] : null; }
		}

		/// <summary>Shows the system's open dialog.</summary>
		protected override bool RunLocal(IWin32Window owner, LocalFilespace local)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Title = Title;
				dlg.Filter = Filter ?? string.Empty;
				dlg.FilterIndex = FilterIndex + 1;
				dlg.Multiselect = AllowMultipleSelection;
				dlg.InitialDirectory = InitialLocalFolder ?? string.Empty;
				while (dlg.ShowDialog(owner) == DialogResult.OK)
				{
					FilterIndex = dlg.FilterIndex - 1;
					SelectedDNADecoders.Clear();
					foreach (string file in dlg.FileNames)
					{
						SelectedDNADecoders.Add(new DNADecoder(Path.GetFullPath(file)));
					}
					SetCurrentLocation(local, new DNADecoder(Path.GetDirectoryName(Path.GetFullPath(dlg.FileName))));
					if (RaiseFileOk())
					{
						return true;
					}
				}
				SelectedDNADecoders.Clear();
				return false;
			}
		}

		/// <summary>Takes the selected items (one unless several are allowed).</summary>
		protected override bool Accept(Filespace filespace, DNADecoder location, List<DNADecoder> selected)
		{
			if (selected.Count == 0 || (selected.Count > 1 && !AllowMultipleSelection))
			{
				return false;
			}
			SelectedDNADecoders.Clear();
			SelectedDNADecoders.AddRange(selected);
			return true;
		}

		/// <summary>The columns of a single selected data item, as the GetColumnInformation handler gives them.</summary>
		protected override string DescribeSelection(List<DNADecoder> selected)
		{
			if (selected.Count != 1 || GetColumnInformation == null)
			{
				return string.Empty;
			}
			ColumnInformationEventArgs e = new ColumnInformationEventArgs(selected[0], UseLabelsForVariableNames);
			GetColumnInformation(this, e);
			if (DisplayVariablesInAlphaOrder)
			{
				e.Columns.Sort(StringComparer.CurrentCultureIgnoreCase);
			}
			return e.Columns.Count == 0 ? string.Empty : "Columns: " + string.Join(", ", e.Columns.ToArray());
		}
	}
}
