/*
 * Carries one project element to event handlers; the element is set once in the constructor and
 * only read afterwards.
 */
using System;
using GARRETRA.EG.ProjectElements;

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// Summary description for ElementEventArgs.
	/// </summary>
	public class ElementEventArgs : EventArgs
	{
		private Element m_Element;

		public ElementEventArgs(Element element)
		{
			m_Element = element;
		}

        public Element Element
        {
            get { return m_Element; }
        }
	}
}
