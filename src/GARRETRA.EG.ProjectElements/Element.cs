using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Xml;
using GARRETRA.Shared;
using GARRETRA.Shared.FileSelectionDialogs.Utilities;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// An item of a project: data, a program, a task, a result, a note, a process flow...
	/// Each element has a unique ID, a label, the ID of the container (process flow) that holds it
	/// and, for produced items (code, log, results, output data), the ID of the element that produced it.
	/// </summary>
	public abstract class Element : IDisposable
	{
		/// <summary>
		/// Every new instance gets a fresh 32-digit hex ID; ReadXml replaces it with the stored
		/// one.
		/// </summary>
		private string m_ID = Guid.NewGuid().ToString("N");
		private string m_Label = string.Empty;
		private string m_Container = string.Empty;
		private bool m_HasError;
		private string m_LastActiveAssociatedElementID = string.Empty;
		private string m_LastRefreshAssociatedElementName = string.Empty;

		/// <summary>Creates an element (also used when an element is read from a project file).</summary>
		protected Element()
		{
		}

		/// <summary>Creates an element with its label, in the given container.</summary>
		protected Element(string label, string container)
		{
			m_Label = label ?? string.Empty;
			m_Container = container ?? string.Empty;
		}

		#region Identity and place

		/// <summary>The unique ID of the element in its project.</summary>
		public string ID
		{
			get { return m_ID; }
			internal set { m_ID = value; }
		}

		/// <summary>The name shown to the user. ProjectCollection.RenameElement renames with checks and events.</summary>
		public virtual string Label
		{
			get { return m_Label; }
			set { m_Label = value ?? string.Empty; }
		}

		/// <summary>The kind of the element.</summary>
		public abstract ElementType Type { get; }

		/// <summary>The ID of the container (process flow) that holds the element.</summary>
		public string Container
		{
			get { return m_Container; }
			set { m_Container = value ?? string.Empty; }
		}

		/// <summary>The ID of the element that produced this one (empty when none).</summary>
		protected internal string ParentID { get; set; }

		/// <summary>The project that holds the element; null until it is added.</summary>
		public ProjectCollection Project { get; internal set; }

		/// <summary>The element that produced this one (the task of a log, code or result), or null.</summary>
		public Element GetParent()
		{
			// Returns null before the element is added to a project or when it has no producer.
			if (Project == null || string.IsNullOrEmpty(ParentID))
			{
				return null;
			}
			return Project.GetElement(ParentID);
		}

		/// <summary>The producer of the element looked up in the given project (before the element is added).</summary>
		internal Element GetParentIn(ProjectCollection project)
		{
			// Expects a non-null project whenever ParentID is set.
			return string.IsNullOrEmpty(ParentID) ? null : project.GetElement(ParentID);
		}

		/// <summary>
		/// The elements this one comes from: its producer first, then the elements linked into it
		/// (the input data of a task).
		/// </summary>
		public IList<Element> GetParents()
		{
			return Project == null ? new List<Element>() : Project.GetParentsOf(this);
		}

		/// <summary>The container (process flow) that holds the element, or null.</summary>
		public ContainerElement GetContainer()
		{
			return Project == null ? null : Project.GetElement(Container) as ContainerElement;
		}

		/// <summary>The label, followed by the label of the producing element when there is one.</summary>
		public string ParentedLabel
		{
			get
			{
				Element parent = GetParent();
				// For example "Log (Query)".
				return parent == null ? Label : string.Format("{0} ({1})", Label, parent.Label);
			}
		}

		/// <summary>The shortcuts (ShortCutToElement) in the project that point to this element.</summary>
		public ArrayList ShortCutElements
		{
			get
			{
				// Scans every element of the project and builds a new list on each call.
				ArrayList list = new ArrayList();
				if (Project != null)
				{
					foreach (Element element in Project.GetElementList())
					{
						ShortCutToElement shortcut = element as ShortCutToElement;
						if (shortcut != null && shortcut.ReferenceID == ID)
						{
							list.Add(shortcut);
						}
					}
				}
				return list;
			}
		}

		/// <summary>The ID of the associated element (tab) that was active when the element's views were last shown.</summary>
		public string LastActiveAssociatedElementID
		{
			get { return m_LastActiveAssociatedElementID; }
			set { m_LastActiveAssociatedElementID = value ?? string.Empty; }
		}

		/// <summary>The label of the associated element whose view was active before the last refresh.</summary>
		public string LastRefreshAssociatedElementName
		{
			get { return m_LastRefreshAssociatedElementName; }
			set { m_LastRefreshAssociatedElementName = value ?? string.Empty; }
		}

		#endregion

		#region State, icon, views

		/// <summary>True when the last run or open of the element failed.</summary>
		public bool HasError
		{
			get { return m_HasError; }
			set
			{
				// IconChanged fires only when the value actually changes.
				if (m_HasError != value)
				{
					m_HasError = value;
					OnIconChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>The error of the last failure, or null.</summary>
		public Exception ErrorException { get; set; }

		/// <summary>True once the element has been deleted or closed.</summary>
		public bool IsDisposed { get; private set; }

		/// <summary>Raised when the element's icon changes (e.g. its error state).</summary>
		public event EventHandler IconChanged;

		/// <summary>Raised when the views of the element must show its content again.</summary>
		public event EventHandler UpdateView;

		/// <summary>The image of the element's kind.</summary>
		protected virtual Images.IMAGEID IconID => Images.IMAGEID.TASK;

		/// <summary>The small (16x16) icon of the element.</summary>
		public virtual Icon IconSmall => Images.GetIcon(IconID, Images.SMALLIMAGESIZE, Images.SMALLIMAGESIZE);

		/// <summary>The small icon as a bitmap.</summary>
		public Bitmap BitmapSmall => IconSmall.ToBitmap();

		/// <summary>Raises IconChanged.</summary>
		protected void OnIconChanged(EventArgs e)
		{
			IconChanged?.Invoke(this, e);
		}

		/// <summary>Tells the views of the element (and the project's listeners) to show it again.</summary>
		public virtual void OnUpdateView(EventArgs e)
		{
			UpdateView?.Invoke(this, e);
			if (Project != null)
			{
				Project.FireUpdateElementView(this);
			}
		}

		/// <summary>Marks the element as gone; views drop it.</summary>
		public virtual void Dispose()
		{
			// Only sets the flag; this method releases no resources.
			IsDisposed = true;
		}

		#endregion

		#region Export and send to

		/// <summary>True when the element can be exported as a step of a flow.</summary>
		public virtual bool CanExportAsStep => this is IExportable;

		/// <summary>True when the element can be published.</summary>
		public virtual bool CanPublish => this is IFileElement || this is IExportable;

		/// <summary>True when the element can be sent by e-mail as a step of a flow.</summary>
		public virtual bool CanSendToAsStep => this is IExportable;

		/// <summary>True when the element's content can be opened in a spreadsheet.</summary>
		public virtual bool CanSendToExcel => false;

		/// <summary>True when the element's content can be opened in a word processor.</summary>
		public virtual bool CanSendToWord => false;

		/// <summary>True when the element's content can be opened in a presentation program.</summary>
		public virtual bool CanSendToPowerPoint => false;

		/// <summary>True when the element's content can be sent as an e-mail attachment.</summary>
		public virtual bool CanSendToMailRecipient => this is IExportable || this is IFileElement;

		/// <summary>True when the element's content can be opened with the system's viewer.</summary>
		public virtual bool CanSendToSystemViewer => this is IExportable || this is IFileElement;

		/// <summary>Opens the content in the word processor.</summary>
		public void SendToWord()
		{
			OpenContentFile();
		}

		/// <summary>Opens the content in the spreadsheet program.</summary>
		public void SendToExcel()
		{
			OpenContentFile();
		}

		/// <summary>Opens the content in the presentation program.</summary>
		public void SendToPowerPoint()
		{
			OpenContentFile();
		}

		/// <summary>Opens the content with the program the system registers for its file type.</summary>
		public void SendToSystemViewer()
		{
			OpenContentFile();
		}

		/// <summary>Opens a new e-mail with the content attached.</summary>
		public void SendToMailRecipient()
		{
			string file = GetContentFile();
			StringCollection attachments = new StringCollection();
			attachments.Add(file);
			StringCollection none = new StringCollection();
			SendToEMail.Send(attachments, Label, string.Empty, string.Empty, none, none, none, string.Empty, string.Empty, true);
		}

		/// <summary>
		/// The file holding the element's content: its own file when it has one, otherwise a new
		/// temporary file the content is exported to.
		/// </summary>
		/// <exception cref="NotSupportedException">The element has no content to send.</exception>
		protected internal string GetContentFile()
		{
			IFileElement fileElement = this as IFileElement;
			IExportable exportable = this as IExportable;
			// The element's own file is used only when it is not embedded and exists on disk;
			// otherwise the content is exported.
			if (fileElement != null && !fileElement.Embedded && File.Exists(fileElement.LocalFilePath))
			{
				return fileElement.LocalFilePath;
			}
			if (exportable == null)
			{
				throw new NotSupportedException(string.Format("'{0}' has no content that can be sent.", Label));
			}
			// Each call makes its own temporary folder, so the default file name can be used as is
			// without clashing. This method does not delete the folder.
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string name = exportable.DefaultFileName;
			// Adds the extension only when the name has none, for example "Report" with "html"
			// gives "Report.html".
			if (string.IsNullOrEmpty(Path.GetExtension(name)))
			{
				name += "." + exportable.DefaultExtension;
			}
			string file = Path.Combine(folder, name);
			exportable.Export(new SaveAsPath(new FileInfo(file)));
			return file;
		}

		private void OpenContentFile()
		{
			// UseShellExecute opens the file with the program registered for its type instead of
			// trying to run it.
			Process.Start(new ProcessStartInfo(GetContentFile()) { UseShellExecute = true });
		}

		#endregion

		#region Project file

		/// <summary>
		/// Writes the element's part of the project file. The project has already written the start
		/// of the element's node (with the attribute Type = the class name) and ends it afterwards.
		/// Overrides write their own attributes first, then call base (bases may write child nodes),
		/// then write their own child nodes.
		/// </summary>
		protected internal virtual void WriteXml(XmlWriter writer)
		{
			// XmlWriter needs attributes before any child node. This is why overrides write their
			// attributes, then call base, then write child nodes.
			writer.WriteAttributeString("ID", ID);
			writer.WriteAttributeString("Label", Label);
			writer.WriteAttributeString("Container", Container);
			// Parent is written only when there is a producer; ReadXml reads its absence back as
			// null.
			if (!string.IsNullOrEmpty(ParentID))
			{
				writer.WriteAttributeString("Parent", ParentID);
			}
			if (HasError)
			{
				writer.WriteAttributeString("HasError", "true");
			}
		}

		/// <summary>Reads what WriteXml wrote; overrides call base first.</summary>
		protected internal virtual void ReadXml(XmlNode node)
		{
			// When the ID attribute is missing, the ID made for the new instance stays.
			ID = ReadAttribute(node, "ID", ID);
			// Sets the fields directly, so overrides of the Label setter do not run while the file
			// is read.
			m_Label = ReadAttribute(node, "Label", string.Empty);
			m_Container = ReadAttribute(node, "Container", string.Empty);
			ParentID = ReadAttribute(node, "Parent", null);
			// Only the exact text "true" sets the flag. Setting the field skips IconChanged, which
			// fires only through the property.
			m_HasError = ReadAttribute(node, "HasError", null) == "true";
		}

		/// <summary>The value of an attribute of the node, or the default when it is missing.</summary>
		protected internal static string ReadAttribute(XmlNode node, string name, string defaultValue)
		{
			// Attributes is null for nodes that are not elements.
			XmlAttribute attribute = node.Attributes == null ? null : node.Attributes[name];
			return attribute == null ? defaultValue : attribute.Value;
		}

		/// <summary>The text of a child node, or the default when it is missing.</summary>
		protected internal static string ReadChildText(XmlNode node, string name, string defaultValue)
		{
			XmlNode child = node[name];
			return child == null ? defaultValue : child.InnerText;
		}

		#endregion

		/// <summary>The label.</summary>
		public override string ToString()
		{
			return Label;
		}
	}
}
