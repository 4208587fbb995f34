using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.Utilities;
using log4net;

namespace GARRETRA.EG.ProjectElementViews
{
	/// <summary>
	/// The base of the views that show one project element in a tab of the main window.
	/// A view is a Form that MainForm hosts inside a ContentViewPanel (TopLevel false, no border).
	/// It shows its element again when the element asks for it (Element.OnUpdateView), hands the
	/// commands that belong to the main window to it (ElementViewEvent), and prints and sends its content.
	/// </summary>
	public abstract class ElementView : Form, ISendToCommands, IPrintCommands
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(ElementView));

		private readonly Element m_Element;
		private bool m_UseElementLabelAsTitle = true;
		private bool m_IsClosed;
		private PageSettings m_PageSettings;

		/// <summary>
		/// Raised when the view asks the main window to carry out a command on its element.
		/// </summary>
		public event ElementViewEventHandler ElementViewEvent;

		/// <summary>
		/// Raised when the focus enters the view.
		/// </summary>
		public event EventHandler ElementViewGotFocus;

		/// <summary>
		/// Creates the view of an element.
		/// </summary>
		/// <exception cref="ViewException">There is no element (a shortcut whose target is gone).</exception>
		protected ElementView(Element element)
		{
			if (element == null)
			{
				throw new ViewException("The item this shortcut refers to no longer exists. Delete the shortcut, or add the item to the project again.");
			}
			m_Element = element;
			TopLevel = false;
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			Text = element.Label;
		}

		#region Properties

		/// <summary>
		/// The element the view shows.
		/// </summary>
		public Element Element
		{
			get { return m_Element; }
		}

		/// <summary>
		/// The label of the element (the title of its tab).
		/// </summary>
		public string ElementLabel
		{
			get { return m_Element.Label; }
		}

		/// <summary>
		/// When true (the default), the view's title follows the element's label; set it to false
		/// before giving the view a title of its own.
		/// </summary>
		public bool UseElementLabelAsTitle
		{
			get { return m_UseElementLabelAsTitle; }
			set
			{
				m_UseElementLabelAsTitle = value;
				if (value)
				{
					Text = m_Element.Label;
				}
			}
		}

		/// <summary>
		/// True once the view has been closed (or disposed).
		/// </summary>
		public bool IsClosed
		{
			get { return m_IsClosed || IsDisposed; }
		}

		#endregion

		#region Showing the element

		/// <summary>
		/// Shows the element's content again (the element changed).
		/// </summary>
		protected abstract void UpdateView();

		/// <summary>
		/// Shows the element's content for the first time (the last step of a view's constructor),
		/// then follows the element's changes. A view that cannot show its element is disposed.
		/// </summary>
		protected void LoadView()
		{
			try
			{
				UpdateView();
			}
			catch
			{
				Dispose();
				throw;
			}
			m_Element.UpdateView += HandleElementUpdateView;
		}

		/// <summary>
		/// The text the view prints.
		/// </summary>
		protected abstract string ContentText { get; }

		private void HandleElementUpdateView(object sender, EventArgs e)
		{
			if (IsDisposed)
			{
				return;
			}
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler(HandleElementUpdateView), sender, e);
				return;
			}
			if (m_UseElementLabelAsTitle)
			{
				Text = m_Element.Label;
			}
			try
			{
				UpdateView();
			}
			catch (Exception ex)
			{
				_logger.Error("UpdateView() - could not show " + m_Element.Label + " again.", ex);
				ShowError(ex.Message);
			}
		}

		/// <summary>
		/// The local file the element holds, or null when it holds none or the file is not there.
		/// </summary>
		protected string ElementFilePath
		{
			get
			{
				IFileElement fileElement = m_Element as IFileElement;
				if (fileElement == null)
				{
					return null;
				}
				try
				{
					string path = fileElement.LocalFilePath;
					return !string.IsNullOrEmpty(path) && File.Exists(path) ? path : null;
				}
				catch (IOException)
				{
					return null;
				}
			}
		}

		/// <summary>
		/// The text the element holds: the text of a program, log or note, or the content of its file.
		/// </summary>
		/// <exception cref="ViewException">The element holds a file that is not on this computer.</exception>
		protected string ReadElementText()
		{
			TextElement textElement = m_Element as TextElement;
			if (textElement != null)
			{
				return textElement.Text;
			}
			SubmitableElement program = m_Element as SubmitableElement;
			if (program != null)
			{
				return program.SubmitString;
			}
			string path = ElementFilePath;
			if (path == null)
			{
				throw new ViewException(string.Format("The file of '{0}' cannot be found.", m_Element.Label));
			}
			return File.ReadAllText(path);
		}

		/// <summary>
		/// Tells the user that the view cannot show something.
		/// </summary>
		protected void ShowError(string message)
		{
			MessageBox.Show(DialogOwner, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// The window dialogs opened from the view belong to.
		/// </summary>
		protected IWin32Window DialogOwner
		{
			get { return (IWin32Window)TopLevelControl ?? this; }
		}

		/// <summary>
		/// Asks the user for a line of text; null when the user cancels.
		/// </summary>
		protected string PromptForText(string caption, string prompt, string value)
		{
			using (Form dialog = new Form())
			{
				Label label = new Label();
				label.Text = prompt;
				label.SetBounds(9, 10, 372, 16);
				TextBox box = new TextBox();
				box.Text = value ?? string.Empty;
				box.SetBounds(12, 30, 372, 20);
				Button ok = new Button();
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				ok.SetBounds(228, 60, 75, 23);
				Button cancel = new Button();
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				cancel.SetBounds(309, 60, 75, 23);
				dialog.Text = caption;
				dialog.ClientSize = new Size(396, 95);
				dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
				dialog.StartPosition = FormStartPosition.CenterParent;
				dialog.MinimizeBox = false;
				dialog.MaximizeBox = false;
				dialog.ShowInTaskbar = false;
				dialog.Controls.AddRange(new Control[] { label, box, ok, cancel });
				dialog.AcceptButton = ok;
				dialog.CancelButton = cancel;
				return dialog.ShowDialog(DialogOwner) == DialogResult.OK ? box.Text : null;
			}
		}

		#endregion

		#region Context menu

		/// <summary>
		/// Makes the view's context menu: the view's own commands, then Save, Save As, Export,
		/// Send To and Properties, which the main window carries out (ElementViewEvent).
		/// </summary>
		protected ContextMenuStrip CreateContextMenu()
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			AddContextCommands(menu.Items);
			if (menu.Items.Count > 0)
			{
				menu.Items.Add(new ToolStripSeparator());
			}
			ToolStripItem save = AddCommand(menu.Items, "&Save", ElementViewEventType.Save);
			ToolStripItem saveAs = AddCommand(menu.Items, "Save &As...", ElementViewEventType.SaveAs);
			ToolStripItem export = AddCommand(menu.Items, "&Export...", ElementViewEventType.ExportAs);
			ToolStripMenuItem sendTo = new ToolStripMenuItem("Sen&d To");
			ToolStripItem word = AddCommand(sendTo.DropDownItems, "Word", ElementViewEventType.SendToWord);
			ToolStripItem excel = AddCommand(sendTo.DropDownItems, "Excel", ElementViewEventType.SendToExcel);
			ToolStripItem powerPoint = AddCommand(sendTo.DropDownItems, "PowerPoint", ElementViewEventType.SendToPowerPoint);
			ToolStripItem viewer = AddCommand(sendTo.DropDownItems, "Default Viewer", ElementViewEventType.SendToSystemViewer);
			ToolStripItem mail = AddCommand(sendTo.DropDownItems, "E-mail Recipient", ElementViewEventType.SendToMail);
			menu.Items.Add(sendTo);
			menu.Items.Add(new ToolStripSeparator());
			AddCommand(menu.Items, "P&roperties", ElementViewEventType.Properties);
			menu.Opening += delegate
			{
				ISaveable saveable = m_Element as ISaveable;
				save.Visible = saveAs.Visible = saveable != null;
				save.Enabled = saveable != null && saveable.CanSave;
				saveAs.Enabled = saveable != null && saveable.CanSaveAs;
				export.Enabled = m_Element is IExportable;
				word.Enabled = m_Element.CanSendToWord;
				excel.Enabled = m_Element.CanSendToExcel;
				powerPoint.Enabled = m_Element.CanSendToPowerPoint;
				viewer.Enabled = m_Element.CanSendToSystemViewer;
				mail.Enabled = m_Element.CanSendToMailRecipient;
				UpdateContextCommands();
			};
			return menu;
		}

		/// <summary>
		/// Adds the view's own commands at the top of its context menu.
		/// </summary>
		protected virtual void AddContextCommands(ToolStripItemCollection items)
		{
		}

		/// <summary>
		/// Enables the view's own context commands as the menu opens.
		/// </summary>
		protected virtual void UpdateContextCommands()
		{
		}

		/// <summary>
		/// Adds a menu item that hands the command to the main window.
		/// </summary>
		protected ToolStripItem AddCommand(ToolStripItemCollection items, string text, ElementViewEventType eventType)
		{
			return items.Add(text, null, delegate { RaiseElementViewEvent(eventType); });
		}

		#endregion

		#region Events

		/// <summary>
		/// Asks the main window to carry out a command on the element.
		/// </summary>
		protected void RaiseElementViewEvent(ElementViewEventType eventType)
		{
			ElementViewEventHandler handler = ElementViewEvent;
			if (handler != null)
			{
				handler(this, new ElementViewEventArgs(m_Element, eventType));
			}
		}

		/// <summary>
		/// Tells the main window that the view got the focus.
		/// </summary>
		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);
			EventHandler handler = ElementViewGotFocus;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Closes the view as Form.Close closes a form that is not top-level: FormClosing (a handler may cancel), then
		/// FormClosed and Dispose. Mono's Form.Close does nothing for an embedded form while a modal dialog is active
		/// (the profile manager, when the profile changes).
		/// </summary>
		public new void Close()
		{
			FormClosingEventArgs closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
			OnFormClosing(closing);
			if (!closing.Cancel)
			{
				OnFormClosed(new FormClosedEventArgs(CloseReason.UserClosing));
				Dispose();
			}
		}

		/// <summary>
		/// Marks the view closed and stops following its element.
		/// </summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			m_IsClosed = true;
			m_Element.UpdateView -= HandleElementUpdateView;
			base.OnFormClosed(e);
		}

		/// <summary>
		/// Stops following the element.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			m_IsClosed = true;
			if (m_Element != null)
			{
				m_Element.UpdateView -= HandleElementUpdateView;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Passes the focus on to the view's first control.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			if (ActiveControl != null)
			{
				ActiveControl.Focus();
			}
			else
			{
				SelectNextControl(null, true, true, true, true);
			}
		}

		#endregion

		#region ISendToCommands

		/// <summary>Sends the element to the word processor.</summary>
		public void SendToWord()
		{
			RaiseElementViewEvent(ElementViewEventType.SendToWord);
		}

		/// <summary>Sends the element to the spreadsheet program.</summary>
		public void SendToExcel()
		{
			RaiseElementViewEvent(ElementViewEventType.SendToExcel);
		}

		/// <summary>Sends the element to the presentation program.</summary>
		public void SendToPowerPoint()
		{
			RaiseElementViewEvent(ElementViewEventType.SendToPowerPoint);
		}

		/// <summary>Opens the element with the system's viewer.</summary>
		public void SendToSystemViewer()
		{
			RaiseElementViewEvent(ElementViewEventType.SendToSystemViewer);
		}

		/// <summary>Sends the element by e-mail.</summary>
		public void SendToMailRecipient()
		{
			RaiseElementViewEvent(ElementViewEventType.SendToMail);
		}

		#endregion

		#region IPrintCommands

		/// <summary>
		/// Lets the user choose the paper, orientation and margins the view prints with.
		/// </summary>
		public void PageSetup()
		{
			using (PageSetupDialog dialog = new PageSetupDialog())
			{
				dialog.PageSettings = m_PageSettings != null ? (PageSettings)m_PageSettings.Clone() : new PageSettings();
				if (dialog.ShowDialog(DialogOwner) == DialogResult.OK)
				{
					m_PageSettings = dialog.PageSettings;
				}
			}
		}

		/// <summary>
		/// Prints the view's content on the given printer (the default printer when null).
		/// </summary>
		public void Print(PrinterSettings printerSettings)
		{
			using (PrintDocument document = CreatePrintDocument())
			{
				if (printerSettings != null)
				{
					document.PrinterSettings = printerSettings;
				}
				document.Print();
			}
		}

		/// <summary>
		/// Shows how the view's content will print.
		/// </summary>
		public void PrintPreview()
		{
			using (PrintDocument document = CreatePrintDocument())
			using (PrintPreviewDialog dialog = new PrintPreviewDialog())
			{
				if (!document.PrinterSettings.IsValid)
				{
					// Without a printer there is no page to lay out (the preview would fail at each repaint): say so, as Print does.
					throw new InvalidPrinterException(document.PrinterSettings);
				}
				dialog.Document = document;
				dialog.ShowDialog(DialogOwner);
			}
		}

		/// <summary>
		/// A document that prints ContentText line by line, page after page.
		/// </summary>
		internal PrintDocument CreatePrintDocument()
		{
			PrintDocument document = new PrintDocument();
			document.DocumentName = m_Element.Label;
			if (m_PageSettings != null)
			{
				document.DefaultPageSettings = (PageSettings)m_PageSettings.Clone();
			}
			string[] lines = (ContentText ?? string.Empty).Replace("\r\n", "\n").Split('\n');
			int next = 0;
			Font font = new Font(FontFamily.GenericMonospace, 9f);
			document.BeginPrint += delegate { next = 0; };
			document.PrintPage += delegate(object sender, PrintPageEventArgs e)
			{
				float lineHeight = font.GetHeight(e.Graphics);
				float y = e.MarginBounds.Top;
				while (next < lines.Length && (y + lineHeight <= e.MarginBounds.Bottom || y == e.MarginBounds.Top))
				{
					e.Graphics.DrawString(lines[next++], font, Brushes.Black, e.MarginBounds.Left, y);
					y += lineHeight;
				}
				e.HasMorePages = next < lines.Length;
			};
			document.Disposed += delegate { font.Dispose(); };
			return document;
		}

		#endregion
	}
}
