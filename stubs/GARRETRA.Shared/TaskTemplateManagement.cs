// Stand-in for the maker's GARRETRA.Shared library: TaskTemplateManagement, one task template file (a task's saved settings).
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using GARRETRA.Shared.AddIns.Consumers;

namespace GARRETRA.Shared
{
	/// <summary>
	/// A task template file: <c>&lt;TaskTemplate Name=".." Clsid=".." TaskType=".."&gt;task settings XML&lt;/TaskTemplate&gt;</c>.
	/// </summary>
	public class TaskTemplateManagement
	{
		/// <summary>Reads the template file.</summary>
		/// <exception cref="ArgumentException">The file is missing or is not a task template.</exception>
		public TaskTemplateManagement(string fileName, TaskIcons icons)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load(fileName);
			}
			catch (Exception e)
			{
				if (e is XmlException || e is IOException || e is UnauthorizedAccessException)
				{
					throw new ArgumentException(string.Format("{0} is not a readable task template: {1}", fileName, e.Message), "fileName", e);
				}
				throw;
			}
			XmlElement root = doc.DocumentElement;
			if (root.Name != "TaskTemplate" || root.GetAttribute("Clsid").Length == 0)
			{
				throw new ArgumentException(fileName + " is not a task template.", "fileName");
			}
			FullPathName = Path.GetFullPath(fileName);
			Name = root.GetAttribute("Name").Length > 0 ? root.GetAttribute("Name") : Path.GetFileNameWithoutExtension(fileName);
			Task_CLSID = root.GetAttribute("Clsid");
			TaskType = root.GetAttribute("TaskType");
			XML = root.InnerText;
			TemplateIcon = icons.GetIcon(Task_CLSID);
		}

		/// <summary>The template's name.</summary>
		public string Name { get; private set; }

		/// <summary>The template file's full path.</summary>
		public string FullPathName { get; private set; }

		/// <summary>The CLSID of the task the template is for.</summary>
		public string Task_CLSID { get; private set; }

		/// <summary>The kind of task ("WIZARD" for a wizard task).</summary>
		public string TaskType { get; private set; }

		/// <summary>The task's saved settings.</summary>
		public string XML { get; private set; }

		/// <summary>The task's icon.</summary>
		public Icon TemplateIcon { get; private set; }
	}
}
