using System;
using System.Text;
using System.Xml;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// Keeps the settings of an element as the XML its WriteXml writes, so that a dialog's changes can be rolled back
	/// and an element copied.
	/// </summary>
	internal static class ElementState
	{
		/// <summary>The element's state as written to a project file.</summary>
		internal static string Capture(Element element)
		{
			StringBuilder text = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;
			using (XmlWriter writer = XmlWriter.Create(text, settings))
			{
				writer.WriteStartElement("Element");
				element.WriteXml(writer);
				writer.WriteEndElement();
			}
			return text.ToString();
		}

		/// <summary>Gives the element the state captured earlier.</summary>
		internal static void Restore(Element element, string state)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(state);
			element.ReadXml(document.DocumentElement);
		}
	}
}
