// Stand-in for the maker's GARRETRA.Shared library: FileDialogBase, the common part of the program's open and save
// dialogs: a "Look in" list of filespaces, the items of the current location, the file types and the remembered locations.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using GARRETRA.Shared.FileSelectionDialogs.Filespaces;
using log4net;

namespace GARRETRA.Shared.FileSelectionDialogs
{
	/// <summary>
	/// The common part of the open and save dialogs. With only the local filespace the system's own dialog is shown;
	/// otherwise a window lists the chosen filespace's items, and choosing the local filespace opens the system's dialog.
	/// The last location and filter of each <see cref="InitialLocationKey"/> are kept in the settings file.
	/// </summary>
	public abstract class FileDialogBase : Form
	{
		/// <summary>The file name of the dialogs' settings file (in SharedEnvironment.ApplicationDataFolder).</summary>
		public const string SettingsFileName = "FileDialogs.xml";

		private static readonly ILog _logger = LogManager.GetLogger(typeof(FileDialogBase));
		private static Form s_Current;
		private readonly string m_SettingsFile;
		private readonly ComboBox m_LookIn = new ComboBox();
		private readonly ListView m_List = new ListView();
		private readonly ComboBox m_Types = new ComboBox();
		private readonly Label m_Status = new Label();
		private readonly TableLayoutPanel m_Bottom = new TableLayoutPanel();
		private FlowLayoutPanel m_Buttons;
		private int m_LookInIndex = -1;
		private int m_SavedFilterIndex = -1;
		private string m_Key;
		private Filespace m_Filespace;
		private DNADecoder m_Location;

		/// <summary>The name box.</summary>
		protected readonly TextBox m_FileName = new TextBox();

		/// <summary>Creates the dialog; <paramref name="settingsFile"/> keeps the remembered locations.</summary>
		protected FileDialogBase(string settingsFile)
		{
			m_SettingsFile = SharedEnvironment.LocalPath(settingsFile);
			Filespaces = new List<Filespace>();
			Size = new System.Drawing.Size(620, 440);
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			Button up = new Button { Text = "Up", AutoSize = true };
			up.Click += delegate { GoUp(); };
			FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			m_LookIn.DropDownStyle = m_Types.DropDownStyle = ComboBoxStyle.DropDownList;
			m_LookIn.Width = 300;
			top.Controls.AddRange(new Control[] { new Label { Text = "Look in:", AutoSize = true, Anchor = AnchorStyles.Left }, m_LookIn, up });
			m_List.Dock = DockStyle.Fill;
			m_List.View = View.Details;
			m_List.FullRowSelect = true;
			m_List.HideSelection = false;
			m_List.Columns.Add("Name", 360);
			m_List.Columns.Add("Type", 200);
			m_Bottom.Dock = DockStyle.Bottom;
			m_Bottom.AutoSize = true;
			m_Bottom.ColumnCount = 2;
			m_Bottom.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			m_Bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			AddRow("File name:", m_FileName);
			AddRow("Files of type:", m_Types);
			m_Status.AutoSize = true;
			m_Bottom.Controls.Add(m_Status);
			m_Bottom.SetColumnSpan(m_Status, 2);
			Button ok = new Button { Text = "OK" };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			ok.Click += delegate { OnOk(); };
			m_Buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, AutoSize = true };
			m_Buttons.Controls.AddRange(new Control[] { cancel, ok });
			m_Bottom.Controls.Add(m_Buttons);
			m_Bottom.SetColumnSpan(m_Buttons, 2);
			Controls.AddRange(new Control[] { m_List, m_Bottom, top });
			AcceptButton = ok;
			CancelButton = cancel;
			m_LookIn.SelectedIndexChanged += OnLookInChanged;
			m_Types.SelectedIndexChanged += delegate { FilterIndex = m_Types.SelectedIndex; Navigate(m_Location); };
			m_List.ItemActivate += delegate { OnOk(); };
			m_List.SelectedIndexChanged += delegate { OnSelectionChanged(); };
		}

		/// <summary>The open or save dialog being shown, or null.</summary>
		public static Form CurrentFileSelectionDialog
		{
			get { return s_Current; }
		}

		/// <summary>The filespaces offered in "Look in", in order.</summary>
		public List<Filespace> Filespaces { get; private set; }

		/// <summary>The dialog's title.</summary>
		public string Title
		{
			get { return Text; }
			set { Text = value; }
		}

		/// <summary>The file types: "Name|patterns" pairs joined with '|'.</summary>
		public string Filter { get; set; }

		/// <summary>The chosen file type (0-based).</summary>
		public int FilterIndex { get; set; }

		/// <summary>Which remembered settings are not restored.</summary>
		public eIgnoreSettings IgnoreSettings { get; set; }

		/// <summary>The name under which the location and file type are remembered; setting it restores them.</summary>
		public string InitialLocationKey
		{
			get { return m_Key; }
			set
			{
				m_Key = value;
				SettingsKey key = Settings(null);
				if (key != null)
				{
					InitialLocation = LocationDescriptor.FromXML(Read(key, "Location"));
					int index;
					m_SavedFilterIndex = int.TryParse(Read(key, "FilterIndex"), out index) ? index : -1;
				}
			}
		}

		/// <summary>The location the dialog starts in; null for the top of the first filespace.</summary>
		public LocationDescriptor InitialLocation { get; set; }

		/// <summary>The XML form of <see cref="InitialLocation"/>.</summary>
		public string InitialLocationString
		{
			get { return InitialLocation == null ? null : InitialLocation.XML; }
			set { InitialLocation = LocationDescriptor.FromXML(value); }
		}

		/// <summary>The XML form of the location the user ended in.</summary>
		public string CurrentLocationString
		{
			get { return m_Filespace == null ? InitialLocationString : new LocationDescriptor(m_Filespace.Name, m_Location).XML; }
		}

		/// <summary>Raised when the user accepts; cancel it to keep the dialog open.</summary>
		public event CancelEventHandler FileOk;

		/// <summary>Shows the dialog.</summary>
		public new DialogResult ShowDialog()
		{
			return ShowDialog(null);
		}

		/// <summary>Shows the dialog over <paramref name="owner"/>.</summary>
		public new DialogResult ShowDialog(IWin32Window owner)
		{
			if (Filespaces.Count == 0)
			{
				throw new InvalidOperationException("The file dialog has no filespace.");
			}
			if (m_SavedFilterIndex >= 0 && IgnoreSettings != eIgnoreSettings.Filters)
			{
				FilterIndex = m_SavedFilterIndex;
			}
			s_Current = this;
			try
			{
				DialogResult result;
				if (Filespaces.TrueForAll(f => f is LocalFilespace))
				{
					result = RunLocal(owner, (LocalFilespace)Filespaces[0]) ? DialogResult.OK : DialogResult.Cancel;
				}
				else
				{
					Fill();
					result = base.ShowDialog(owner);
				}
				if (result == DialogResult.OK)
				{
					Remember();
				}
				return result;
			}
			finally
			{
				s_Current = null;
			}
		}

		/// <summary>Adds a labelled row above the status line.</summary>
		protected void AddRow(string label, Control control)
		{
			control.Dock = DockStyle.Fill;
			m_Bottom.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
			m_Bottom.Controls.Add(control);
			if (m_Buttons != null)
			{
				m_Bottom.Controls.SetChildIndex(m_Status, m_Bottom.Controls.Count - 1);
				m_Bottom.Controls.SetChildIndex(m_Buttons, m_Bottom.Controls.Count - 1);
			}
		}

		/// <summary>Raises <see cref="FileOk"/>; true when no handler canceled.</summary>
		protected bool RaiseFileOk()
		{
			CancelEventArgs e = new CancelEventArgs();
			if (FileOk != null)
			{
				FileOk(this, e);
			}
			return !e.Cancel;
		}

		/// <summary>Sets the location the user ended in.</summary>
		protected void SetCurrentLocation(Filespace filespace, DNADecoder location)
		{
			m_Filespace = filespace;
			m_Location = location;
		}

		/// <summary>The local folder of <see cref="InitialLocation"/>, or null.</summary>
		protected string InitialLocalFolder
		{
			get
			{
				LocationDescriptor l = InitialLocation;
				return l != null && l.FilespaceName == LocalFilespace.FilespaceName && l.Location != null ? l.Location.GetProperty(DNADecoder.eProperties.FULLNAME_PC) : null;
			}
		}

		/// <summary>Shows the system's dialog for the local filespace and takes its answer; true when the user accepted.</summary>
		protected abstract bool RunLocal(IWin32Window owner, LocalFilespace local);

		/// <summary>Takes the user's choice at <paramref name="location"/>; false when it is not a valid choice.</summary>
		protected abstract bool Accept(Filespace filespace, DNADecoder location, List<DNADecoder> selected);

		/// <summary>Called when the selection in the list changes; returns the text of the status line.</summary>
		protected virtual string DescribeSelection(List<DNADecoder> selected)
		{
			return string.Empty;
		}

		private void Fill()
		{
			m_LookIn.Items.Clear();
			int start = -1;
			for (int i = 0; i < Filespaces.Count; i++)
			{
				m_LookIn.Items.Add(Filespaces[i].Name);
				if (!(Filespaces[i] is LocalFilespace) && (start < 0 || (InitialLocation != null && InitialLocation.FilespaceName == Filespaces[i].Name)))
				{
					start = i;
				}
			}
			m_Types.Items.Clear();
			string[] parts = (Filter ?? string.Empty).Split('|');
			for (int i = 0; i + 1 < parts.Length; i += 2)
			{
				m_Types.Items.Add(parts[i]);
			}
			if (m_Types.Items.Count > 0)
			{
				m_Types.SelectedIndex = Math.Max(0, Math.Min(FilterIndex, m_Types.Items.Count - 1));
			}
			m_LookInIndex = start;
			m_Filespace = Filespaces[start];
			m_LookIn.SelectedIndex = start;
			bool atInitial = InitialLocation != null && InitialLocation.FilespaceName == m_Filespace.Name;
			Navigate(atInitial ? InitialLocation.Location : null);
		}

		private void OnLookInChanged(object sender, EventArgs e)
		{
			int index = m_LookIn.SelectedIndex;
			if (index < 0 || index == m_LookInIndex)
			{
				return;
			}
			LocalFilespace local = Filespaces[index] as LocalFilespace;
			if (local != null)
			{
				if (RunLocal(this, local))
				{
					DialogResult = DialogResult.OK;
				}
				else
				{
					m_LookIn.SelectedIndex = m_LookInIndex;
				}
				return;
			}
			m_LookIn.Items[m_LookInIndex] = m_Filespace.Name;
			m_LookInIndex = index;
			m_Filespace = Filespaces[index];
			Navigate(null);
		}

		private void Navigate(DNADecoder location)
		{
			if (m_Filespace == null)
			{
				return;
			}
			m_List.BeginUpdate();
			m_List.Items.Clear();
			m_Status.Text = string.Empty;
			try
			{
				Regex pattern = Pattern();
				foreach (DNADecoder item in m_Filespace.GetItems(location))
				{
					bool container = m_Filespace.IsContainer(item);
					if (container || !IsFile(item) || pattern.IsMatch(item.Name))
					{
						ListViewItem row = new ListViewItem(new string[] { item.Name, Kind(item) });
						row.Tag = item;
						m_List.Items.Add(row);
					}
				}
				m_Location = location;
				m_LookIn.Items[m_LookInIndex] = location == null ? m_Filespace.Name : location.DisplayName;
				if (m_List.Items.Count == 0)
				{
					m_Status.Text = "This folder is empty.";
				}
			}
			catch (Exception ex)
			{
				_logger.Warn("Could not list " + (location == null ? m_Filespace.Name : location.DisplayName), ex);
				m_Status.Text = ex.Message;
			}
			finally
			{
				m_List.EndUpdate();
			}
		}

		/// <summary>Shows the location above the one shown; above a server or a top folder, the top of the filespace.</summary>
		private void GoUp()
		{
			if (m_Location != null)
			{
				GARRETRA.EG.SDS.Model.Base parent = ((GARRETRA.EG.SDS.Model.Base)m_Location.CreateObject()).Parent;
				Navigate(parent == null ? null : new DNADecoder(parent.DNA));
			}
		}

		/// <summary>
		/// The folder the names before the last lead to, from the top of the filespace when the first is empty (a path
		/// starting with '/'), else from the location shown; false when the filespace has no such folder.
		/// </summary>
		private bool FindFolder(string[] names, out DNADecoder folder)
		{
			folder = names[0].Length == 0 ? null : m_Location;
			try
			{
				foreach (string name in names.Take(names.Length - 1).Where(n => n.Length > 0))
				{
					folder = m_Filespace.GetItems(folder).FirstOrDefault(i => m_Filespace.IsContainer(i) && string.Equals(i.Name, name, StringComparison.CurrentCultureIgnoreCase));
					if (folder == null)
					{
						return false;
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				_logger.Warn("Could not find the folder of " + m_FileName.Text, ex);
				return false;
			}
		}

		private void OnOk()
		{
			List<DNADecoder> selected = Selected();
			if (selected.Count == 0)
			{
				// A typed path goes to its folder where the filespace has it; then its name (with or without its extension)
				// is the item of that name there, as the system's dialog takes it.
				string[] names = m_FileName.Text.Trim().Split('/', '\\');
				string typed = names[names.Length - 1];
				DNADecoder folder;
				if (names.Length > 1 && FindFolder(names, out folder))
				{
					Navigate(folder);
					m_FileName.Text = typed;
				}
				foreach (ListViewItem row in m_List.Items)
				{
					if (string.Equals(row.Text, typed, StringComparison.CurrentCultureIgnoreCase)
						|| (!typed.Contains(".") && string.Equals(System.IO.Path.GetFileNameWithoutExtension(row.Text), typed, StringComparison.CurrentCultureIgnoreCase)))
						selected.Add((DNADecoder)row.Tag);
				}
			}
			if (selected.Count == 1 && m_Filespace.IsContainer(selected[0]))
			{
				Navigate(selected[0]);
				return;
			}
			selected.RemoveAll(d => m_Filespace.IsContainer(d));
			try
			{
				if (Accept(m_Filespace, m_Location, selected) && RaiseFileOk())
				{
					DialogResult = DialogResult.OK;
				}
			}
			catch (GARRETRA.Shared.Exceptions.ObjectNotFoundException ex)
			{
				m_Status.Text = ex.Message;
			}
		}

		private void OnSelectionChanged()
		{
			List<DNADecoder> selected = Selected();
			if (selected.Count == 1 && !m_Filespace.IsContainer(selected[0]))
			{
				m_FileName.Text = selected[0].Name;
			}
			m_Status.Text = DescribeSelection(selected);
		}

		private List<DNADecoder> Selected()
		{
			List<DNADecoder> selected = new List<DNADecoder>();
			foreach (ListViewItem row in m_List.SelectedItems)
			{
				selected.Add((DNADecoder)row.Tag);
			}
			return selected;
		}

		private Regex Pattern()
		{
			string[] parts = (Filter ?? string.Empty).Split('|');
			int at = 2 * m_Types.SelectedIndex + 1;
			string patterns = at > 0 && at < parts.Length ? parts[at] : "*";
			List<string> regexes = new List<string>();
			foreach (string p in patterns.Split(';'))
			{
				regexes.Add(Regex.Escape(p.Trim()).Replace(@"\*", ".*").Replace(@"\?", "."));
			}
			return new Regex("^(" + string.Join("|", regexes.ToArray()) + ")$", RegexOptions.IgnoreCase);
		}

		// The kind of item the Type column shows.
		private static string Kind(DNADecoder item)
		{
			switch (item.Type)
			{
				case DNADecoder.eTypes.SERVER:
					return "Server";
				case DNADecoder.eTypes.table:
					return "Library";
				case DNADecoder.eTypes.GARRETRA_DF_FOLDER:
				case DNADecoder.eTypes.GARRETRA_IE_FOLDER:
					return "Folder";
				case DNADecoder.eTypes.GARRETRA_DA_SASDAT:
				case DNADecoder.eTypes.GARRETRA_DA_VIEWITEM:
				case DNADecoder.eTypes.GARRETRA_DS_TDATA:
				case DNADecoder.eTypes.GARRETRA_DS_OMDATASET:
					return "Data";
				case DNADecoder.eTypes.GARRETRA_IE_STORED_PROCESS:
					return "Stored Process";
				case DNADecoder.eTypes.GARRETRA_DS_INFOMAP:
					return "Information Map";
				case DNADecoder.eTypes.GARRETRA_DS_CUBE:
				case DNADecoder.eTypes.GARRETRA_DS_ANALYTIC_CUBE:
					return "OLAP Cube";
				case DNADecoder.eTypes.StoredProcessComponentOrProgram:
					return "Project Item";
				default:
					return "File";
			}
		}

		private static bool IsFile(DNADecoder item)
		{
			return item.GetProperty(DNADecoder.eProperties.PATH).Length > 0 && item.Type != DNADecoder.eTypes.GARRETRA_DA_SASDAT
				&& item.Type != DNADecoder.eTypes.GARRETRA_DA_VIEWITEM && item.Type != DNADecoder.eTypes.GARRETRA_DS_TDATA;
		}

		private SettingsKey Settings(XmlDocument doc)
		{
			if (string.IsNullOrEmpty(m_Key))
			{
				return null;
			}
			doc = doc ?? new XmlDocument();
			try
			{
				if (File.Exists(m_SettingsFile))
				{
					doc.Load(m_SettingsFile);
				}
			}
			catch (Exception ex)
			{
				_logger.Warn("Could not read " + m_SettingsFile, ex);
				doc.RemoveAll();
			}
			if (doc.DocumentElement == null)
			{
				doc.AppendChild(doc.CreateElement("FileDialogs"));
			}
			return new SettingsKey(doc.DocumentElement).CreateSubKey(m_Key);
		}

		private static string Read(SettingsKey key, string name)
		{
			try
			{
				return key.GetSetting(name);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		private void Remember()
		{
			XmlDocument doc = new XmlDocument();
			SettingsKey key = Settings(doc);
			if (key == null)
			{
				return;
			}
			key.StoreSetting("Location", CurrentLocationString);
			key.StoreSetting("FilterIndex", FilterIndex.ToString(System.Globalization.CultureInfo.InvariantCulture));
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_SettingsFile)));
				doc.Save(m_SettingsFile);
			}
			catch (Exception ex)
			{
				_logger.Warn("Could not write " + m_SettingsFile, ex);
			}
		}
	}
}
