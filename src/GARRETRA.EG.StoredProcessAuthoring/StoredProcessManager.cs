using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using com.garretra.prompts.definitions;
using GARRETRA.EG.Controls.Parameters;
using GARRETRA.EG.DataAccess.OpenDialogs;
using GARRETRA.EG.SDS;
using GARRETRA.EG.SDS.Metadata;
using GARRETRA.EG.SDS.Model;
using GARRETRA.Shared;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.Shared.Parameters;

namespace GARRETRA.EG.StoredProcessAuthoring
{
	/// <summary>
	/// Creates or edits a stored process made from a program or a flow: the dialog shows its name, description,
	/// folder of the metadata repository, server, code, data and prompts; saving registers it in the folder
	/// (<see cref="Dna"/>) and keeps its <see cref="Settings"/>. Without a folder to keep it in (no profile
	/// connected, or a repository without folders) saving fails with a <see cref="MetadataException"/>.
	/// </summary>
	public class StoredProcessManager
	{
		private readonly IList<PromptDefinitionInterface> m_ProjectPrompts;
		private string m_Description = string.Empty;
		private string m_Server;
		private string m_Folder;
		private readonly List<string> m_Prompts = new List<string>();

		/// <summary>Creates the manager.</summary>
		/// <param name="getValuesCallback">Loads a prompt's list of values.</param>
		/// <param name="getValuesOptions">The places values can be loaded from.</param>
		/// <param name="projectPrompts">The project's prompts, offered to the stored process.</param>
		/// <param name="showColumnLabels">Show column labels rather than names.</param>
		public StoredProcessManager(GetValuesCallback getValuesCallback, ArrayList getValuesOptions, IList<PromptDefinitionInterface> projectPrompts, bool showColumnLabels)
		{
			// A null prompt list counts as no project prompts.
			m_ProjectPrompts = projectPrompts ?? new List<PromptDefinitionInterface>();
			// Strings start empty, not null; an empty Settings makes ReadSettings take server and
			// folder from UIDefaultValues or the registration.
			Name = Code = Settings = Dna = UIDefaultValues = string.Empty;
			InputDataSources = new List<ICanBeInputData>();
			OutputDataSources = new List<SaveAsPath>();
			AdditionalParameters = new List<ParameterWrapper>();
		}

		/// <summary>Lets the user add code from a file, a server or the project ("Add Code" button).</summary>
		public static NewItemsAdder GetNewItemsCallback { get; set; }

		/// <summary>The stored process's name.</summary>
		public string Name { get; set; }

		/// <summary>The program it runs.</summary>
		public string Code { get; set; }

		/// <summary>Its settings (description, server, folder, data, prompts) as XML.</summary>
		public string Settings { get; set; }

		/// <summary>The DNA of the registered stored process (empty until registered).</summary>
		public string Dna { get; set; }

		/// <summary>The choices a new stored process starts from ("server=...;folder=..."); updated on save.</summary>
		public string UIDefaultValues { get; set; }

		/// <summary>Whether the code is generated from a task (then it cannot be edited here).</summary>
		public bool IsDerivedFromTask { get; set; }

		/// <summary>The data the stored process reads.</summary>
		public List<ICanBeInputData> InputDataSources { get; private set; }

		/// <summary>The data the stored process writes.</summary>
		public List<SaveAsPath> OutputDataSources { get; private set; }

		/// <summary>The prompts it asks.</summary>
		public List<ParameterWrapper> AdditionalParameters { get; private set; }

		/// <summary>
		/// Shows the dialog; on Save or Save and Run registers the stored process.
		/// </summary>
		/// <exception cref="MetadataException">There is no folder to register it in.</exception>
		public StoredProcessManagerResult ShowDialog(IWin32Window owner)
		{
			// Fields must match Settings and UIDefaultValues before the controls are filled from
			// them.
			ReadSettings();
			StoredProcessManagerResult result = StoredProcessManagerResult.Cancel;
			using (Form form = new Form())
			{
				form.Text = "Stored Process";
				form.ClientSize = new Size(560, 520);
				form.MinimizeBox = form.ShowInTaskbar = false;
				form.StartPosition = FormStartPosition.CenterParent;

				TextBox name = AddField(form, "Name:", new TextBox { Text = Name }, 12);
				TextBox description = AddField(form, "Description:", new TextBox { Text = m_Description }, 40);
				ComboBox folder = AddField(form, "Location:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 68);
				foreach (OMFolder f in new Broker().Root.GetDeferredCollection(typeof(OMFolder)))
				{
					folder.Items.Add(f.Path);
				}
				folder.SelectedItem = m_Folder;
				// A folder that is null or not listed leaves no selection, so the first folder is
				// taken; with no folders none is, and Register later throws.
				if (folder.SelectedIndex < 0 && folder.Items.Count > 0)
				{
					folder.SelectedIndex = 0;
				}
				ComboBox server = AddField(form, "Server:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 96);
				foreach (Server s in new Broker().Root.Servers)
				{
					server.Items.Add(s.Name);
				}
				// A server name that is not listed leaves no selection, and m_Server becomes null
				// on OK.
				server.SelectedItem = m_Server ?? Server.DefaultServerName;

				TextBox code = AddField(form, "Code:", new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Text = Code, ReadOnly = IsDerivedFromTask, Height = 170, Font = new Font(FontFamily.GenericMonospace, 9f) }, 124);
				// Disabled when there is no callback, so AddSource never invokes a null
				// GetNewItemsCallback.
				Button addCode = new Button { Text = "Add Code...", Location = new Point(12, 152), Size = new Size(80, 25), Enabled = !IsDerivedFromTask && GetNewItemsCallback != null };
				addCode.Click += delegate { AddCode(addCode, code); };
				form.Controls.Add(addCode);

				ListBox data = AddField(form, "Data:", new ListBox { Height = 70 }, 302);
				foreach (ICanBeInputData input in InputDataSources)
				{
					data.Items.Add("Input: " + DataName(input.Server, input.Library, input.Member));
				}
				foreach (SaveAsPath output in OutputDataSources)
				{
					data.Items.Add("Output: " + DataName(output.Server == null ? null : output.Server.Name, output.SDSParent == null ? null : output.SDSParent.Name, output.FileNameNoExtension));
				}
				CheckedListBox prompts = AddField(form, "Prompts:", new CheckedListBox { Height = 80, CheckOnClick = true }, 380);
				foreach (ParameterWrapper p in AdditionalParameters)
				{
					// Wrapped parameters start checked; a project prompt starts checked only when
					// its ToString text was saved in m_Prompts.
					prompts.Items.Add(p, true);
				}
				foreach (PromptDefinitionInterface p in m_ProjectPrompts)
				{
					if (!prompts.Items.Contains(p))
					{
						prompts.Items.Add(p, m_Prompts.Contains(p.ToString()));
					}
				}

				Button save = new Button { Text = "Save", Location = new Point(300, 480), Size = new Size(75, 25) };
				Button saveRun = new Button { Text = "Save and Run", Location = new Point(380, 480), Size = new Size(90, 25) };
				Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(475, 480), Size = new Size(75, 25) };
				EventHandler close = delegate(object sender, EventArgs e)
				{
					// A blank name leaves DialogResult unset, so the dialog stays open.
					if (name.Text.Trim().Length == 0)
					{
						MessageBox.Show(form, "The stored process needs a name.", form.Text);
						return;
					}
					result = sender == save ? StoredProcessManagerResult.Save_Close : StoredProcessManagerResult.Save_Run;
					form.DialogResult = DialogResult.OK;
				};
				save.Click += close;
				saveRun.Click += close;
				form.Controls.AddRange(new Control[] { save, saveRun, cancel });
				form.CancelButton = cancel;

				// Cancel or closing the window returns before any field changes or anything is
				// registered.
				if (form.ShowDialog(owner) != DialogResult.OK)
				{
					return StoredProcessManagerResult.Cancel;
				}
				Name = name.Text.Trim();
				m_Description = description.Text;
				m_Folder = folder.SelectedItem as string;
				m_Server = server.SelectedItem as string;
				Code = code.Text;
				m_Prompts.Clear();
				// Prompts are rebuilt from the checked items only; unchecked ones are dropped from
				// both lists.
				AdditionalParameters.Clear();
				foreach (object p in prompts.CheckedItems)
				{
					m_Prompts.Add(p.ToString());
					if (p is ParameterWrapper)
					{
						AdditionalParameters.Add((ParameterWrapper)p);
					}
				}
			}
			// Written before Register, so the choices are kept for the next stored process even
			// when registering throws.
			UIDefaultValues = string.Format("server={0};folder={1}", m_Server, m_Folder);
			// May throw MetadataException after the fields above have already taken the dialog's
			// values.
			Register();
			return result;
		}

		/// <summary>
		/// Writes <see cref="Code"/> to the registered stored process.
		/// </summary>
		/// <returns>Save_Close when written; Cancel (after telling the user) when it is not in the repository.</returns>
		public StoredProcessManagerResult SetStoredProcessCode(IWin32Window owner)
		{
			StoredProcess sp = Find(owner);
			if (sp == null)
			{
				return StoredProcessManagerResult.Cancel;
			}
			// Refreshes the fields from Settings so the rewrite keeps them and picks up the
			// current data lists.
			ReadSettings();
			sp.Code = Code;
			Settings = WriteSettings();
			return StoredProcessManagerResult.Save_Close;
		}

		/// <summary>
		/// Reads the registered stored process's code into <see cref="Code"/>, and its server into <see cref="Settings"/>.
		/// </summary>
		/// <returns>Save_Close when read; Cancel (after telling the user) when it is not in the repository.</returns>
		public StoredProcessManagerResult SynchronizeCode(IWin32Window owner)
		{
			StoredProcess sp = Find(owner);
			if (sp == null)
			{
				return StoredProcessManagerResult.Cancel;
			}
			ReadSettings();
			Code = sp.Code;
			// The repository's server replaces the one kept in Settings.
			m_Server = sp.ServerName;
			Settings = WriteSettings();
			return StoredProcessManagerResult.Save_Close;
		}

		private static T AddField<T>(Form form, string label, T field, int top) where T : Control
		{
			form.Controls.Add(new Label { Text = label, Location = new Point(12, top + 3), AutoSize = true });
			field.Location = new Point(100, top);
			field.Width = 448;
			field.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			form.Controls.Add(field);
			return field;
		}

		private static string DataName(string server, string library, string member)
		{
			// Library "WORK", member "CARS", server "Local" gives "WORK.CARS (Local)"; with no
			// library only the member is shown.
			return string.IsNullOrEmpty(library) ? member : string.Format("{0}.{1} ({2})", library, member, server);
		}

		private static void AddCode(Button button, TextBox code)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			AddSource(menu, "From This Computer...", FODType.Local, code);
			AddSource(menu, "From a Server...", FODType.Server, code);
			AddSource(menu, "From the Project...", FODType.Project, code);
			// Disposal is posted to the button's message queue so the menu is not disposed while
			// it is still raising its own events.
			menu.Closed += delegate { button.BeginInvoke(new MethodInvoker(menu.Dispose)); };
			menu.Show(button, new Point(0, button.Height));
		}

		private static void AddSource(ContextMenuStrip menu, string text, FODType source, TextBox code)
		{
			menu.Items.Add(text, null, delegate
			{
				string added;
				if (GetNewItemsCallback(code.FindForm(), source, out added) == DialogResult.OK && !string.IsNullOrEmpty(added))
				{
					code.AppendText((code.TextLength > 0 ? Environment.NewLine : string.Empty) + added);
				}
			});
		}

		private void Register()
		{
			OMFolder folder = null;
			// No break, so when paths repeat the last matching folder is used.
			foreach (OMFolder f in new Broker().Root.GetDeferredCollection(typeof(OMFolder)))
			{
				if (f.Path == m_Folder)
				{
					folder = f;
				}
			}
			if (folder == null)
			{
				throw new MetadataException(eErrorCodes.NO_METADATA_CONNECTION, MetadataHelper.IsActiveProviderConnected
					? "The metadata repository holds no folder to keep the stored process in."
					: "No metadata profile is connected: there is no folder to keep the stored process in.");
			}
			// Looked up before saving, while Dna still names the old registration.
			StoredProcess registered = Registered();
			StoredProcess saved = folder.AddStoredProcess(Name, Code, m_Server);
			Dna = saved.DNA;
			// Saved under another name or in another folder: the same stored process, so its old registration goes.
			if (registered != null && registered.Path != saved.Path)
			{
				((OMFolder)registered.Parent).RemoveStoredProcess(registered.Name);
			}
			Settings = WriteSettings();
		}

		private StoredProcess Find(IWin32Window owner)
		{
			StoredProcess sp = Registered();
			if (sp == null)
			{
				MessageBox.Show(owner, string.Format("The stored process {0} is not in the metadata repository.", Name), "Stored Process",
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return sp;
		}

		/// <summary>The registered stored process (<see cref="Dna"/>); null when it is not in the repository.</summary>
		private StoredProcess Registered()
		{
			try
			{
				// Any exception from FromDNA, and any object that is not a StoredProcess, count as
				// not registered.
				return Base.FromDNA(Dna) as StoredProcess;
			}
			catch (Exception)
			{
				return null;
			}
		}

		private void ReadSettings()
		{
			// Defaults only: a non-empty Settings overrides both, with empty strings for missing
			// attributes.
			m_Server = Value(UIDefaultValues, "server");
			m_Folder = Value(UIDefaultValues, "folder");
			if (string.IsNullOrEmpty(Settings))
			{
				// One opened from the repository keeps the folder and server it has there.
				StoredProcess registered = Registered();
				if (registered != null)
				{
					m_Server = registered.ServerName;
					m_Folder = ((OMFolder)registered.Parent).Path;
				}
				return;
			}
			XmlDocument doc = new XmlDocument();
			// Malformed Settings throws XmlException here; it is not caught.
			doc.LoadXml(Settings);
			XmlElement root = doc.DocumentElement;
			m_Description = root.GetAttribute("description");
			m_Server = root.GetAttribute("server");
			m_Folder = root.GetAttribute("folder");
			m_Prompts.Clear();
			// m_Prompts is replaced only when Settings is present; otherwise it keeps its current
			// entries.
			foreach (XmlElement p in root.SelectNodes("Prompt"))
			{
				m_Prompts.Add(p.InnerText);
			}
		}

		private string WriteSettings()
		{
			StringBuilder sb = new StringBuilder();
			// No XML declaration, so Settings is the bare element, e.g. <StoredProcess
			// description="" server="Local" folder="/Shared"><Prompt>P</Prompt></StoredProcess>.
			using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				w.WriteStartElement("StoredProcess");
				w.WriteAttributeString("description", m_Description ?? string.Empty);
				w.WriteAttributeString("server", m_Server ?? string.Empty);
				w.WriteAttributeString("folder", m_Folder ?? string.Empty);
				// Input and Output are written from the current lists each time; ReadSettings
				// never reads them back.
				foreach (ICanBeInputData input in InputDataSources)
				{
					w.WriteElementString("Input", DataName(input.Server, input.Library, input.Member));
				}
				foreach (SaveAsPath output in OutputDataSources)
				{
					w.WriteElementString("Output", output.FileName);
				}
				foreach (string p in m_Prompts)
				{
					w.WriteElementString("Prompt", p);
				}
				w.WriteEndElement();
			}
			return sb.ToString();
		}

		private static string Value(string pairs, string key)
		{
			foreach (string pair in (pairs ?? string.Empty).Split(';'))
			{
				int eq = pair.IndexOf('=');
				// The key must match exactly and have a non-empty value, so "server=" gives null;
				// "server=A;folder=/B" gives "/B" for folder. The first match wins, and a value is
				// cut at any ';'.
				if (eq > 0 && pair.Substring(0, eq) == key && eq < pair.Length - 1)
				{
					return pair.Substring(eq + 1);
				}
			}
			return null;
		}
	}
}
