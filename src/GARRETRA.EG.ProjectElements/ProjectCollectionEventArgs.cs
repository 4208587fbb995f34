using System;
using System.Collections;
using System.Xml;
using GARRETRA.Shared;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// The arguments of the project's events: the element concerned, the elements being deleted,
	/// the project file being written (xWriter) or read (xNode).
	/// </summary>
	public class ProjectCollectionEventArgs : EventArgs
	{
		/// <summary>Arguments about one element.</summary>
		public ProjectCollectionEventArgs(Element element)
		{
			this.element = element;
			ElementList = new SortedList();
			if (element != null)
			{
				ElementList.Add(element.ID, element);
			}
		}

		/// <summary>Arguments about several elements, keyed by ID.</summary>
		public ProjectCollectionEventArgs(SortedList elementList)
		{
			ElementList = elementList ?? new SortedList();
		}

		/// <summary>The element concerned.</summary>
		public Element element;

		/// <summary>The elements concerned, keyed by ID (deletion, parameters).</summary>
		public SortedList ElementList { get; private set; }

		/// <summary>Set by a handler to stop the operation (deletion, run).</summary>
		public bool Cancel { get; set; }

		/// <summary>False when the application should not open the element's view automatically.</summary>
		public bool UseAutoOpenSetting { get; set; }

		/// <summary>The dropped object, or the project file being opened.</summary>
		public DNADecoder Decoder { get; set; }

		/// <summary>The writer of the project file, positioned inside its root element (ProjectBeingSaved).</summary>
		public XmlTextWriter xWriter { get; set; }

		/// <summary>The root element of the project file that was read (ProjectOpened).</summary>
		public XmlNode xNode { get; set; }
	}
}
