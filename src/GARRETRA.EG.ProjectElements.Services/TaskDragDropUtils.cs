using System;
using System.Xml;

namespace GARRETRA.EG.ProjectElements.Services
{
	/// <summary>
	/// The text a dragged task carries: &lt;TaskDragDrop Guid="..." IsWizard="true|false" TemplateName="..."/&gt;.
	/// </summary>
	public static class TaskDragDropUtils
	{
		/// <summary>The text a task dragged from a task list carries.</summary>
		public static string CreateDragDropXML(Guid guid, bool isWizard, string templateName)
		{
			XmlDocument document = new XmlDocument();
			XmlElement root = document.CreateElement("TaskDragDrop");
			root.SetAttribute("Guid", guid.ToString("B"));
			root.SetAttribute("IsWizard", isWizard ? "true" : "false");
			if (!string.IsNullOrEmpty(templateName))
			{
				root.SetAttribute("TemplateName", templateName);
			}
			return root.OuterXml;
		}

		/// <summary>
		/// Reads the text of a dragged task; guid is Guid.Empty when the text is not such a text.
		/// </summary>
		public static void GetInfoFromDragDropXML(string xml, out Guid guid, out bool isWizard, out string templateName)
		{
			guid = Guid.Empty;
			isWizard = false;
			templateName = null;
			if (string.IsNullOrEmpty(xml))
			{
				return;
			}
			try
			{
				XmlDocument document = new XmlDocument();
				document.LoadXml(xml);
				XmlElement root = document.DocumentElement;
				Guid parsed;
				if (root.Name != "TaskDragDrop" || !Guid.TryParse(root.GetAttribute("Guid"), out parsed))
				{
					return;
				}
				guid = parsed;
				isWizard = string.Equals(root.GetAttribute("IsWizard"), "true", StringComparison.OrdinalIgnoreCase);
				string template = root.GetAttribute("TemplateName");
				templateName = template.Length > 0 ? template : null;
			}
			catch (XmlException)
			{
				guid = Guid.Empty;
			}
		}
	}
}
