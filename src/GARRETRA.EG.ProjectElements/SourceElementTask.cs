using System;
using System.Xml;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A task that works on one element of the project, its source (the file an import reads, the element an export
	/// writes out or an e-mail carries). The source is linked into the task in its flow.
	/// </summary>
	public abstract class SourceElementTask : SubmitableElement
	{
		private Element m_Source;
		private string m_SourceID = string.Empty;

		/// <summary>Creates the task (used when reading a project file).</summary>
		protected SourceElementTask()
		{
		}

		/// <summary>Creates the task on <paramref name="source"/>.</summary>
		protected SourceElementTask(Element source, string label, string container) : base(label, container)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			m_Source = source;
			m_SourceID = source.ID;
		}

		/// <summary>The element the task works on; null when it was deleted.</summary>
		public Element Source
		{
			get
			{
				Element source = Project == null ? null : Project.GetElement(m_SourceID);
				if (source == null && m_Source != null && !m_Source.IsDisposed && Project == null)
				{
					source = m_Source;
				}
				return source;
			}
		}

		/// <summary>The source, or the element a shortcut source points to.</summary>
		protected Element RealSource
		{
			get
			{
				ShortCutToElement shortcut = Source as ShortCutToElement;
				return shortcut != null ? shortcut.ReferenceElement : Source;
			}
		}

		/// <summary>Links the source into the task once both are in the project.</summary>
		protected void LinkSource()
		{
			Element source = Source;
			if (Project != null && Project.ContainsElement(this) && source != null && Project.ContainsElement(source))
			{
				Project.AddLink(source, this);
			}
		}

		/// <summary>The source, or an error when it is gone.</summary>
		/// <exception cref="InvalidOperationException">The source is no longer in the project.</exception>
		protected Element RequireSource()
		{
			Element source = RealSource;
			if (source == null)
			{
				throw new InvalidOperationException(string.Format("The item that '{0}' works on is no longer in the project.", Label));
			}
			return source;
		}

		/// <summary>Writes the source's ID.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			writer.WriteElementString("Source", m_SourceID);
		}

		/// <summary>Reads what WriteXml wrote.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			m_SourceID = ReadChildText(node, "Source", string.Empty);
		}

		/// <summary>Quotes a text for the generated code: in double quotes, inner quotes doubled.</summary>
		protected static string Quote(string text)
		{
			return "\"" + (text ?? string.Empty).Replace("\"", "\"\"") + "\"";
		}
	}
}
