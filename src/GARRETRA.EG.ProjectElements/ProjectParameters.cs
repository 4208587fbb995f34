using System;
using System.Collections.Generic;
using System.Xml;
using GARRETRA.Shared.Parameters;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// The parameters (prompts) of a project, and the elements being edited that may refer to them.
	/// </summary>
	public class ProjectParameters
	{
		private readonly List<ParameterWrapper> m_Parameters = new List<ParameterWrapper>();
		private readonly List<IParameterizable> m_NewElements = new List<IParameterizable>();

		/// <summary>The parameters of the project.</summary>
		public List<ParameterWrapper> ParametersCollection => m_Parameters;

		/// <summary>The elements being edited (not yet in the project) that may refer to parameters.</summary>
		public List<IParameterizable> NewElementList => m_NewElements;

		/// <summary>The parameter with the given name (case ignored), or null.</summary>
		public ParameterWrapper Parameter(string name)
		{
			return m_Parameters.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Records an element being edited, so that its parameters are known before it is added.</summary>
		public void AddNewParameterizableElement(IParameterizable element)
		{
			if (element != null && !m_NewElements.Contains(element))
			{
				m_NewElements.Add(element);
			}
		}

		/// <summary>Forgets the elements being edited.</summary>
		public void ClearNewElementList()
		{
			m_NewElements.Clear();
		}

		internal void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("Parameters");
			foreach (ParameterWrapper parameter in m_Parameters)
			{
				writer.WriteStartElement("Parameter");
				writer.WriteAttributeString("Name", parameter.Name);
				writer.WriteAttributeString("Prompt", parameter.Prompt ?? string.Empty);
				writer.WriteAttributeString("Default", parameter.DefaultValue ?? string.Empty);
				if (parameter.Value != null)
				{
					writer.WriteAttributeString("Value", parameter.Value);
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		internal void ReadXml(XmlNode root)
		{
			m_Parameters.Clear();
			XmlNode parameters = root["Parameters"];
			if (parameters == null)
			{
				return;
			}
			foreach (XmlNode node in parameters.ChildNodes)
			{
				if (node.Name == "Parameter")
				{
					ParameterWrapper parameter = new ParameterWrapper(Element.ReadAttribute(node, "Name", string.Empty),
						Element.ReadAttribute(node, "Prompt", string.Empty), Element.ReadAttribute(node, "Default", string.Empty));
					parameter.Value = Element.ReadAttribute(node, "Value", null);
					m_Parameters.Add(parameter);
				}
			}
		}
	}
}
