/*
 * Lets the user choose where an export task writes its source's content, and stores that choice in
 * the task only when the dialog closes with OK. The constructor builds the form, fills the library
 * list from the servers of a new Broker's root, and calls LoadSettings, which always selects the
 * local option with the task's path or a default one. ShowWizard then applies the two permission
 * properties, so they must be set before it is called. OnOk reads Destination, which is null for
 * an incomplete or invalid entry, and only then writes the path and the overwrite flag into the
 * task.
 */
using System;
using System.IO;
using System.Windows.Forms;
using GARRETRA.EG.SDS.Model;

namespace GARRETRA.EG.ProjectElements.Forms
{
	/// <summary>
	/// Settings of an export task: where the content of its source element is written
	/// (a file on this computer, or a file in a library folder of a server) and whether an existing file is replaced.
	/// </summary>
	public class ExportWizard : Form
	{
		private readonly ExportTask m_Task;
		private readonly RadioButton m_ToLocal = new RadioButton();
		private readonly RadioButton m_ToServer = new RadioButton();
		private readonly TextBox m_LocalPath = new TextBox();
		private readonly Button m_Browse = new Button();
		private readonly ComboBox m_Library = new ComboBox();
		private readonly TextBox m_FileName = new TextBox();
		private readonly CheckBox m_Overwrite = new CheckBox();

		/// <summary>Creates the wizard on the settings of <paramref name="task"/>.</summary>
		public ExportWizard(ExportTask task)
		{
			if (task == null)
			{
				throw new ArgumentNullException("task");
			}
			m_Task = task;
			Element source = task.Source;
			DialogLayout.InitDialog(this, "Export", 520, 230);
			TableLayoutPanel grid = DialogLayout.AddGrid(this);
			DialogLayout.AddRow(grid, "Export:", new Label { Text = source != null ? source.Label : string.Empty, AutoSize = true }, false);

			m_ToLocal.Text = "To a file on this &computer:";
			m_ToLocal.AutoSize = true;
			DialogLayout.AddRow(grid, null, m_ToLocal, false);
			FlowLayoutPanel localRow = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
			m_LocalPath.Width = 380;
			m_Browse.Text = "&Browse...";
			m_Browse.AutoSize = true;
			m_Browse.Click += OnBrowse;
			localRow.Controls.Add(m_LocalPath);
			localRow.Controls.Add(m_Browse);
			// An empty caption rather than null keeps this row in the second column, under the
			// radio button, instead of spanning both columns.
			DialogLayout.AddRow(grid, string.Empty, localRow, false);

			m_ToServer.Text = "To a &library of a server:";
			m_ToServer.AutoSize = true;
			DialogLayout.AddRow(grid, null, m_ToServer, false);
			m_Library.DropDownStyle = ComboBoxStyle.DropDownList;
			// The list is filled once, here; every library of every server becomes one item, shown
			// by LibraryItem.ToString.
			foreach (Server server in new Broker().Root.Servers)
			{
				foreach (Library library in server.Libraries)
				{
					m_Library.Items.Add(new LibraryItem(server.Name, library));
				}
			}
			DialogLayout.AddRow(grid, "Library:", m_Library, false);
			DialogLayout.AddRow(grid, "File name:", m_FileName, false);
			m_Overwrite.Text = "&Replace the file if it exists";
			m_Overwrite.AutoSize = true;
			DialogLayout.AddRow(grid, null, m_Overwrite, false);

			FlowLayoutPanel buttons = DialogLayout.AddButtonRow(this);
			CancelButton = DialogLayout.AddButton(buttons, "Cancel", DialogResult.Cancel);
			Button ok = DialogLayout.AddButton(buttons, "OK", DialogResult.None);
			ok.Click += OnOk;
			AcceptButton = ok;

			// These handlers are attached before LoadSettings, so its check of the local option
			// already runs UpdateEnabled.
			m_ToLocal.CheckedChanged += delegate { UpdateEnabled(); };
			m_ToServer.CheckedChanged += delegate { UpdateEnabled(); };
			LoadSettings();
		}

		/// <summary>Whether the user may write to this computer's file system.</summary>
		public bool AllowFileSystemNavigation { get; set; } = true;

		/// <summary>Whether the user may write to the libraries of the servers.</summary>
		public bool AllowGarretraServersNavigation { get; set; } = true;

		/// <summary>Shows the wizard; on OK the task holds the new destination.</summary>
		public DialogResult ShowWizard(IWin32Window owner)
		{
			// With both kinds of destination forbidden, no dialog is shown and Cancel is returned,
			// leaving the task unchanged.
			if (!AllowFileSystemNavigation && !AllowGarretraServersNavigation)
			{
				MessageBox.Show(owner, "You are not authorized to export to a file or to a server.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return DialogResult.Cancel;
			}
			m_ToLocal.Enabled = AllowFileSystemNavigation;
			// The server option also needs at least one library to choose from.
			m_ToServer.Enabled = AllowGarretraServersNavigation && m_Library.Items.Count > 0;
			// The local option wins when it is allowed and the server option is not already
			// checked; the server option is checked when it is enabled and either already checked
			// or local is forbidden.
			if (!m_ToServer.Enabled || (AllowFileSystemNavigation && !m_ToServer.Checked))
			{
				m_ToLocal.Checked = AllowFileSystemNavigation;
			}
			else
			{
				m_ToServer.Checked = true;
			}
			UpdateEnabled();
			return ShowDialog(owner);
		}

		/// <summary>The destination the dialog now describes, or null when it is incomplete.</summary>
		internal string Destination
		{
			get
			{
				if (m_ToServer.Checked)
				{
					LibraryItem item = m_Library.SelectedItem as LibraryItem;
					string name = m_FileName.Text.Trim();
					// The name must be a bare file name: any character invalid in a file name,
					// path separators included, rejects it. For example, the name out.csv is
					// joined to the library's path.
					if (item == null || name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
					{
						return null;
					}
					return Path.Combine(item.Library.Path, name);
				}
				string path = m_LocalPath.Text.Trim();
				// A local path counts only while the local option is checked; with neither option
				// checked the result is null.
				return m_ToLocal.Checked && path.Length > 0 && path.IndexOfAny(Path.GetInvalidPathChars()) < 0 ? path : null;
			}
		}

		private void LoadSettings()
		{
			string destination = m_Task.DestinationPath;
			m_Overwrite.Checked = m_Task.Overwrite;
			// An empty saved path falls back to the task's default file name in the user's
			// Personal folder.
			m_LocalPath.Text = destination.Length > 0 ? destination : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), m_Task.DefaultFileName);
			m_FileName.Text = m_Task.DefaultFileName;
			m_ToLocal.Checked = true;
		}

		private void UpdateEnabled()
		{
			m_LocalPath.Enabled = m_Browse.Enabled = m_ToLocal.Checked;
			m_Library.Enabled = m_FileName.Enabled = m_ToServer.Checked;
		}

		private void OnBrowse(object sender, EventArgs e)
		{
			using (SaveFileDialog dlg = new SaveFileDialog())
			{
				dlg.FileName = m_LocalPath.Text;
				// The Replace check box, not this dialog, settles what happens to an existing
				// file.
				dlg.OverwritePrompt = false;
				dlg.Filter = "All files (*.*)|*.*";
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					m_LocalPath.Text = dlg.FileName;
				}
			}
		}

		private void OnOk(object sender, EventArgs e)
		{
			string destination = Destination;
			// The OK button has no DialogResult of its own, so returning here keeps the dialog
			// open for a correction.
			if (destination == null)
			{
				MessageBox.Show(this, "Enter a valid destination file.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			m_Task.DestinationPath = destination;
			m_Task.Overwrite = m_Overwrite.Checked;
			DialogResult = DialogResult.OK;
		}

		/// <summary>A library in the list, shown with its server.</summary>
		private sealed class LibraryItem
		{
			internal LibraryItem(string serverName, Library library)
			{
				ServerName = serverName;
				Library = library;
			}

			internal string ServerName { get; }

			internal Library Library { get; }

			public override string ToString()
			{
				// Shows the library's name followed by its server's name in parentheses.
				return string.Format("{0} ({1})", Library.Name, ServerName);
			}
		}
	}
}
