using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows.Forms;
using System.Xml;
using log4net;
using GARRETRA.Shared;

namespace GARRETRA.EG.DataAccess.OpenDialogs
{
	/// <summary>
	/// Lets the user choose the tables of a database file: the sheets of a workbook
	/// (.xlsx, .xlsm), or the file itself for a one-table file (.dbf, or a text file that can be imported). The descriptor of a
	/// sheet is the file's descriptor with Name = the sheet and eDisplayName = "file[sheet]".
	/// </summary>
	public class SheetSelector : Form
	{
		private const string SpreadsheetNamespace = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
		private static readonly ILog _logger = LogManager.GetLogger(typeof(SheetSelector));
		private readonly DNADecoder m_Decoder;
		private readonly ListBox m_Tables = new ListBox();
		private readonly Button m_OK = new Button();

		/// <summary>
		/// Creates the dialog listing the tables of the file.
		/// </summary>
		public SheetSelector(DNADecoder decoder)
		{
			if (decoder == null)
			{
				throw new ArgumentNullException("decoder");
			}
			m_Decoder = decoder;
			Text = "Select Tables";
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			Size = new System.Drawing.Size(360, 320);

			Label label = new Label();
			label.Dock = DockStyle.Top;
			label.Height = 36;
			label.Padding = new Padding(6);
			m_Tables.Dock = DockStyle.Fill;
			m_Tables.SelectedIndexChanged += delegate { m_OK.Enabled = m_Tables.SelectedItems.Count > 0; };
			m_Tables.DoubleClick += delegate { if (m_OK.Enabled) { DialogResult = DialogResult.OK; } };

			string error;
			IList<string> tables = TablesOf(FileOf(decoder), out error);
			foreach (string table in tables)
			{
				m_Tables.Items.Add(table);
			}
			label.Text = error ?? string.Format("Choose the tables of {0}:", decoder.Name);
			if (m_Tables.Items.Count == 1)
			{
				m_Tables.SelectedIndex = 0;
			}

			m_OK.Text = "OK";
			m_OK.DialogResult = DialogResult.OK;
			m_OK.Enabled = m_Tables.SelectedItems.Count > 0;
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.FlowDirection = FlowDirection.RightToLeft;
			buttons.Dock = DockStyle.Bottom;
			buttons.Height = 34;
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(m_OK);

			Controls.Add(m_Tables);
			Controls.Add(label);
			Controls.Add(buttons);
			AcceptButton = m_OK;
			CancelButton = cancel;
			Multiselect = false;
		}

		/// <summary>
		/// Whether several tables may be chosen.
		/// </summary>
		public bool Multiselect
		{
			get { return m_Tables.SelectionMode == SelectionMode.MultiExtended; }
			set { m_Tables.SelectionMode = value ? SelectionMode.MultiExtended : SelectionMode.One; }
		}

		/// <summary>
		/// The descriptors of the chosen tables.
		/// </summary>
		public DNADecoder[] DNADecoders
		{
			get
			{
				List<DNADecoder> decoders = new List<DNADecoder>();
				foreach (string table in m_Tables.SelectedItems)
				{
					decoders.Add(DecoderOf(m_Decoder, table));
				}
				return decoders.ToArray();
			}
		}

		internal ListBox TableList
		{
			get { return m_Tables; }
		}

		/// <summary>
		/// The descriptor of a table of the file: the file's own descriptor when the table is
		/// the file, else a copy named after the table.
		/// </summary>
		internal static DNADecoder DecoderOf(DNADecoder file, string table)
		{
			if (table == file.Name)
			{
				return file;
			}
			DNADecoder decoder = new DNADecoder(file.Type, table, 1);
			foreach (DNADecoder.eProperties property in new DNADecoder.eProperties[] { DNADecoder.eProperties.server, DNADecoder.eProperties.FULLNAME_PC, DNADecoder.eProperties.PATH })
			{
				string value = file.GetProperty(property);
				if (value.Length > 0)
				{
					decoder.SetProperty(property, value);
				}
			}
			decoder.SetProperty(DNADecoder.eProperties.eDisplayName, string.Format("{0}[{1}]", file.Name, table));
			return decoder;
		}

		/// <summary>
		/// The tables of a database file; empty with a reason when they cannot be listed.
		/// </summary>
		internal static IList<string> TablesOf(string path, out string error)
		{
			error = null;
			List<string> tables = new List<string>();
			string extension = Path.GetExtension(path ?? string.Empty).ToLowerInvariant();
			if (path == null || !System.IO.File.Exists(path))
			{
				error = string.Format("The file {0} was not found.", path);
			}
			else if (extension == ".dbf" || Array.IndexOf(new[] { ".txt", ".csv", ".tab", ".dat", ".asc", ".prn" }, extension) >= 0)
			{
				tables.Add(Path.GetFileName(path));
			}
			else if (extension == ".xlsx" || extension == ".xlsm")
			{
				try
				{
					using (Package package = Package.Open(path, FileMode.Open, FileAccess.Read))
					{
						PackagePart part = package.GetPart(new Uri("/xl/workbook.xml", UriKind.Relative));
						XmlDocument doc = new XmlDocument();
						using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Read))
						{
							doc.Load(stream);
						}
						XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
						ns.AddNamespace("s", SpreadsheetNamespace);
						foreach (XmlElement sheet in doc.SelectNodes("/s:workbook/s:sheets/s:sheet", ns))
						{
							tables.Add(sheet.GetAttribute("name"));
						}
					}
				}
				catch (Exception ex)
				{
					_logger.Warn("Could not read the sheets of " + path, ex);
					error = string.Format("The sheets of {0} could not be read: {1}", Path.GetFileName(path), ex.Message);
				}
			}
			else
			{
				error = string.Format("The tables of {0} files cannot be listed on this computer.", extension);
			}
			return tables;
		}

		private static string FileOf(DNADecoder decoder)
		{
			string path = decoder.GetProperty(DNADecoder.eProperties.FULLNAME_PC);
			return path.Length > 0 ? path : decoder.GetProperty(DNADecoder.eProperties.PATH);
		}
	}
}
