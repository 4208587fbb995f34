using System;
using System.Collections.Generic;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A condition of the project: the elements listed run only when the condition holds.
	/// </summary>
	public class Decision
	{
		private readonly List<Element> m_Elements = new List<Element>();

		/// <summary>Creates an empty condition of the project.</summary>
		public Decision(ProjectCollection project)
		{
			if (project == null)
			{
				throw new ArgumentNullException("project");
			}
			Project = project;
			Condition = string.Empty;
		}

		/// <summary>The project.</summary>
		public ProjectCollection Project { get; private set; }

		/// <summary>The condition (an expression the server evaluates before the elements run).</summary>
		public string Condition { get; set; }

		/// <summary>The elements the condition controls.</summary>
		public List<Element> DecisionElementsList => m_Elements;

		/// <summary>Adds an element the condition controls.</summary>
		public void AddElement(Element element)
		{
			if (element != null && !m_Elements.Contains(element))
			{
				m_Elements.Add(element);
			}
		}

		/// <summary>Removes an element from the condition.</summary>
		public void RemoveElement(Element element)
		{
			m_Elements.Remove(element);
		}

		/// <summary>True when the condition controls the element the link ends at.</summary>
		public bool ConditionByLink(Link link)
		{
			return link != null && m_Elements.Exists(e => e.ID == link.ToID);
		}
	}
}
