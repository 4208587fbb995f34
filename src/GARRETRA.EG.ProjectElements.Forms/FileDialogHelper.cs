using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements.Services;
using GARRETRA.EG.SDS.Model;
using GARRETRA.Shared;
using GARRETRA.Shared.FileSelectionDialogs;
using GARRETRA.Shared.FileSelectionDialogs.Filespaces;

namespace GARRETRA.EG.ProjectElements.Forms
{
	/// <summary>Turns a local file chosen in the open dialog into input data (imports it); null when the import fails or is cancelled.</summary>
	public delegate ICanBeInputData ImportLocalFileHandler(DNADecoder decoder, IWin32Window owner);

	/// <summary>The file-open dialog for choosing input data, and the choice of the server an OLAP/metadata data set is read from.</summary>
	public static class FileDialogHelper
	{
		/// <summary>
		/// Shows the open dialog on the local computer, the servers and (when <paramref name="project"/> is set) the project's data,
		/// and returns the chosen data (local files imported through <paramref name="importLocalFile"/> unless
		/// <paramref name="localFilesAsIs"/>) with their labels, or null when the user cancels. <paramref name="openPath"/> is
		/// where the dialog starts and ends; <paramref name="settingsKey"/> is where it remembers it.
		/// </summary>
		public static ICanBeInputData[] ShowFileOpenDialog(IWin32Window owner, string filter, ProjectCollection project, bool allowMultipleSelection,
			bool localFilesAsIs, string title, ref string openPath, ref AddDataNamespace openMethod, string settingsKey,
			ImportLocalFileHandler importLocalFile, out List<string> labels)
		{
			labels = new List<string>();
			string settingsFile = System.IO.Path.Combine(SharedEnvironment.ApplicationDataFolder, FileOpenDialog.SettingsFileName);
			using (FileOpenDialog dlg = new FileOpenDialog(settingsFile))
			{
				dlg.Filespaces.Add(new LocalFilespace());
				ServersFilespace servers = new ServersFilespace();
				servers.CanNavigateLibraries = true;
				dlg.Filespaces.Add(servers);
				if (project != null)
				{
					EGProjectFilespace projectSpace = new EGProjectFilespace();
					projectSpace.Project = project;
					projectSpace.DataOnly = true;
					dlg.Filespaces.Add(projectSpace);
				}
				dlg.Title = title;
				dlg.AllowMultipleSelection = allowMultipleSelection;
				dlg.Filter = filter ?? FODFilters.OpenDataFilters;
				dlg.InitialLocationKey = settingsKey;
				if (!string.IsNullOrEmpty(openPath))
				{
					dlg.InitialLocationString = openPath;
				}
				dlg.StartPosition = FormStartPosition.CenterParent;

				if (dlg.ShowDialog(owner) != DialogResult.OK || dlg.SelectedDNADecoders.Count == 0)
				{
					return null;
				}
				openPath = dlg.CurrentLocationString;
				openMethod = AddDataNamespace.CreateNew;

				List<ICanBeInputData> selections = new List<ICanBeInputData>();
				foreach (DNADecoder decoder in dlg.SelectedDNADecoders)
				{
					ICanBeInputData data = ToInputData(decoder, owner, project, localFilesAsIs, importLocalFile);
					if (data != null)
					{
						selections.Add(data);
						Element element = data as Element;
						labels.Add(element != null ? element.Label : decoder.Name);
					}
				}
				return selections.Count > 0 ? selections.ToArray() : null;
			}
		}

		private static ICanBeInputData ToInputData(DNADecoder decoder, IWin32Window owner, ProjectCollection project, bool localFilesAsIs,
			ImportLocalFileHandler importLocalFile)
		{
			if (project != null && decoder.Type == DNADecoder.eTypes.StoredProcessComponentOrProgram)
			{
				Element element = project.GetElement(decoder.GetProperty(DNADecoder.eProperties.ElementUniqueID));
				ShortCutToElement shortcut = element as ShortCutToElement;
				return (shortcut != null ? shortcut.ReferenceElement : element) as ICanBeInputData;
			}
			bool localFile = decoder.Type == DNADecoder.eTypes.filename || decoder.Type == DNADecoder.eTypes.FILE_PC;
			if (localFile && !localFilesAsIs && importLocalFile != null)
			{
				return importLocalFile(decoder, owner);
			}
			return new Data(decoder);
		}

		/// <summary>
		/// Returns the name of the server the metadata data set <paramref name="dataset"/> is read through: the only server
		/// when there is one, else the one the user picks (the default server preselected); null when there is no server or the user cancels.
		/// </summary>
		public static string GetOMDatasetServer(OMDataset dataset, IWin32Window owner)
		{
			if (dataset == null)
			{
				throw new ArgumentNullException("dataset");
			}
			List<string> names = new List<string>();
			foreach (Server server in new Broker().Root.Servers)
			{
				names.Add(server.Name);
			}
			if (names.Count == 0)
			{
				MessageBox.Show(owner, "No server is defined to read this data set.", "Select Server", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return null;
			}
			if (names.Count == 1)
			{
				return names[0];
			}

			using (Form chooser = new Form())
			{
				DialogLayout.InitDialog(chooser, "Select Server", 320, 90);
				TableLayoutPanel grid = DialogLayout.AddGrid(chooser);
				ComboBox servers = DialogLayout.AddRow(grid, "Server:", new ComboBox(), false);
				servers.DropDownStyle = ComboBoxStyle.DropDownList;
				servers.Items.AddRange(names.ToArray());
				int defaultIndex = names.IndexOf(Server.DefaultServerName);
				servers.SelectedIndex = defaultIndex >= 0 ? defaultIndex : 0;
				FlowLayoutPanel buttons = DialogLayout.AddButtonRow(chooser);
				chooser.CancelButton = DialogLayout.AddButton(buttons, "Cancel", DialogResult.Cancel);
				chooser.AcceptButton = DialogLayout.AddButton(buttons, "OK", DialogResult.OK);
				return chooser.ShowDialog(owner) == DialogResult.OK ? (string)servers.SelectedItem : null;
			}
		}
	}
}
