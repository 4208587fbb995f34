// Stand-in for the maker's GARRETRA.Shared library: SettingsKey, one key of the settings file.
using System;
using System.Xml;

namespace GARRETRA.Shared
{
	/// <summary>
	/// A key of the settings file: named sub-keys and named string settings.
	/// </summary>
	public class SettingsKey
	{
		private readonly XmlElement m_Element;

		internal SettingsKey(XmlElement element)
		{
			m_Element = element;
		}

		/// <summary>The sub-key of that name, created when missing.</summary>
		public SettingsKey CreateSubKey(string name)
		{
			return new SettingsKey(Child("Key", name, true));
		}

		/// <summary>The value of a setting.</summary>
		/// <exception cref="ArgumentException">The key holds no such setting.</exception>
		public string GetSetting(string name)
		{
			XmlElement setting = Child("Setting", name, false);
			if (setting == null)
			{
				throw new ArgumentException("No setting named " + name, "name");
			}
			return setting.InnerText;
		}

		/// <summary>Stores a setting (SettingsFile.Update writes it to disk).</summary>
		public void StoreSetting(string name, string value)
		{
			Child("Setting", name, true).InnerText = value ?? string.Empty;
		}

		private XmlElement Child(string kind, string name, bool create)
		{
			foreach (XmlNode node in m_Element.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element != null && element.Name == kind && element.GetAttribute("Name") == name)
				{
					return element;
				}
			}
			if (!create)
			{
				return null;
			}
			XmlElement child = m_Element.OwnerDocument.CreateElement(kind);
			child.SetAttribute("Name", name);
			m_Element.AppendChild(child);
			return child;
		}
	}
}
