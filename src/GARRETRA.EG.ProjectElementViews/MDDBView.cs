using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using GARRETRA.EG.Options;
using GARRETRA.EG.ProjectElements;
using GARRETRA.Shared;

namespace GARRETRA.EG.ProjectElementViews
{
	/// <summary>
	/// Shows an OLAP cube element: where the cube lives, the query (view) saved with it and its
	/// metadata filter; Create Slice asks the main window for a slice of the cube.
	/// </summary>
	public class MDDBView : ElementView
	{
		private readonly Cube m_Cube;
		private readonly Label m_Source;
		private readonly TextBox m_Query;
		private CreateSliceHandler m_CreateSlice;

		/// <summary>
		/// Creates the view of a cube.
		/// </summary>
		/// <param name="element">the cube</param>
		/// <param name="options">the program's options</param>
		/// <exception cref="ViewException">The element is not a cube, or the cube's location is unknown.</exception>
		public MDDBView(Element element, EGOptions options)
			: base(element)
		{
			m_Cube = element as Cube;
			if (m_Cube == null)
			{
				throw new ViewException(string.Format("'{0}' is not an OLAP cube.", element.Label));
			}
			if (m_Cube.Decoder == null)
			{
				throw new ViewException(string.Format("The location of the cube '{0}' is not known.", element.Label));
			}
			m_Source = new Label();
			m_Source.Dock = DockStyle.Top;
			m_Source.Height = 24;
			m_Source.TextAlign = ContentAlignment.MiddleLeft;
			m_Query = new TextBox();
			m_Query.Multiline = true;
			m_Query.ReadOnly = true;
			m_Query.WordWrap = false;
			m_Query.ScrollBars = ScrollBars.Both;
			m_Query.BackColor = SystemColors.Window;
			m_Query.Font = new Font(FontFamily.GenericMonospace, 9f);
			m_Query.Dock = DockStyle.Fill;
			m_Query.ContextMenuStrip = CreateContextMenu();
			Button slice = new Button();
			slice.Text = "Create Slice...";
			slice.Dock = DockStyle.Bottom;
			slice.Click += delegate { RequestSlice(); };
			Controls.Add(m_Query);
			Controls.Add(m_Source);
			Controls.Add(slice);
			LoadView();
		}

		/// <summary>
		/// Sets who makes a slice of the cube when the user asks for one.
		/// </summary>
		public void RegisterCreateSliceRequestHandler(CreateSliceHandler handler)
		{
			m_CreateSlice = handler;
		}

		/// <summary>
		/// Asks the registered handler for a slice of the cube; false when none is registered.
		/// </summary>
		internal bool RequestSlice()
		{
			if (m_CreateSlice == null)
			{
				return false;
			}
			m_CreateSlice();
			return true;
		}

		/// <summary>
		/// The query and filter the view shows.
		/// </summary>
		protected override string ContentText
		{
			get { return m_Source.Text + Environment.NewLine + Environment.NewLine + m_Query.Text; }
		}

		/// <summary>
		/// Shows the cube's location, query and filter again.
		/// </summary>
		protected override void UpdateView()
		{
			DNADecoder decoder = m_Cube.Decoder;
			string server = decoder.GetProperty(DNADecoder.eProperties.server);
			m_Source.Text = server.Length > 0 ? string.Format("Cube: {0}    Server: {1}", decoder.DisplayName, server) : "Cube: " + decoder.DisplayName;
			StringBuilder text = new StringBuilder();
			text.AppendLine("Query:");
			text.AppendLine(m_Cube.QueryViewManagerXML.Length > 0 ? Indent(m_Cube.QueryViewManagerXML) : "(no query has been saved with this cube yet)");
			if (m_Cube.MetadataFilterXML.Length > 0)
			{
				text.AppendLine().AppendLine("Metadata filter:").AppendLine(Indent(m_Cube.MetadataFilterXML));
			}
			m_Query.Text = text.ToString().Replace("\r\n", "\n").Replace("\n", "\r\n");
		}

		/// <summary>
		/// The XML indented one element a line (the text as it is when it is not XML).
		/// </summary>
		internal static string Indent(string xml)
		{
			try
			{
				XmlDocument document = new XmlDocument();
				document.LoadXml(xml);
				StringBuilder text = new StringBuilder();
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.OmitXmlDeclaration = true;
				using (XmlWriter writer = XmlWriter.Create(new StringWriter(text), settings))
				{
					document.Save(writer);
				}
				return text.ToString();
			}
			catch (XmlException)
			{
				return xml;
			}
		}
	}
}
