using System;
using GARRETRA.EG.ProjectElements;

namespace GARRETRA.EG.ProjectElementViews
{
	/// <summary>
	/// Carries a command a view asks the main window to carry out on the element it shows.
	/// </summary>
	public class ElementViewEventArgs : EventArgs
	{
		private readonly Element m_Element;
		private readonly ElementViewEventType m_EventType;

		/// <summary>
		/// Creates the arguments of an element view event.
		/// </summary>
		public ElementViewEventArgs(Element element, ElementViewEventType eventType)
		{
			m_Element = element;
			m_EventType = eventType;
		}

		/// <summary>
		/// The element the command applies to.
		/// </summary>
		public Element Element
		{
			get { return m_Element; }
		}

		/// <summary>
		/// What the view asks for.
		/// </summary>
		public ElementViewEventType EventType
		{
			get { return m_EventType; }
		}
	}
}
