/*
 * Keeps the project's conditions and finds the one controlling an element. WriteXml saves each
 * condition with Item children naming its elements' IDs; ReadXml turns those IDs back into
 * elements through the project, so the elements must already be in the project when it runs.
 */
using System.Collections.Generic;
using System.Xml;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// The conditions of a project.
	/// </summary>
	public class DecisionManager : List<Decision>
	{
		private readonly ProjectCollection m_Project;

		internal DecisionManager(ProjectCollection project)
		{
			m_Project = project;
		}

		/// <summary>The condition that controls the element, or null.</summary>
		public Decision GetDecisionForElement(Element element)
		{
			// Find returns the first condition that lists the element, so if an element were
			// listed twice, only that first condition counts.
			return element == null ? null : Find(d => d.DecisionElementsList.Contains(element));
		}

		/// <summary>Removes a deleted element from every condition; conditions left empty are dropped.</summary>
		internal void RemoveElementEverywhere(Element element)
		{
			foreach (Decision decision in this)
			{
				decision.RemoveElement(element);
			}
			// Empty conditions are dropped in a second pass, since removing from the list inside
			// the foreach would throw.
			RemoveAll(d => d.DecisionElementsList.Count == 0);
		}

		internal void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("Decisions");
			foreach (Decision decision in this)
			{
				writer.WriteStartElement("Decision");
				writer.WriteAttributeString("Condition", decision.Condition);
				foreach (Element element in decision.DecisionElementsList)
				{
					writer.WriteStartElement("Item");
					writer.WriteAttributeString("ID", element.ID);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		internal void ReadXml(XmlNode root)
		{
			// Clearing first keeps a second read from adding the conditions again.
			Clear();
			XmlNode decisions = root["Decisions"];
			if (decisions == null)
			{
				return;
			}
			foreach (XmlNode node in decisions.ChildNodes)
			{
				if (node.Name != "Decision")
				{
					continue;
				}
				Decision decision = new Decision(m_Project);
				decision.Condition = Element.ReadAttribute(node, "Condition", string.Empty);
				foreach (XmlNode item in node.ChildNodes)
				{
					// Every child is read whatever its name, and AddElement ignores null and
					// repeated elements.
					decision.AddElement(m_Project.GetElement(Element.ReadAttribute(item, "ID", null)));
				}
				// A condition none of whose IDs resolved is not kept, as RemoveElementEverywhere
				// does.
				if (decision.DecisionElementsList.Count > 0)
				{
					Add(decision);
				}
			}
		}
	}
}
