using System;
using System.Xml;
using GARRETRA.EG.Controls.PubSub;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>A flow step that publishes a package of project items; its publisher holds what is published and where.</summary>
	public class PublishAction : SubmitableElement
	{
		private Publisher m_Publisher = new Publisher();

		/// <summary>Creates the step (used when reading a project file).</summary>
		protected PublishAction()
		{
		}

		/// <summary>Creates the step with its publisher in the given container.</summary>
		public PublishAction(string label, string container, Publisher publisher) : base(label, container)
		{
			thePublisher = publisher;
		}

		/// <summary>A publish step.</summary>
		public override TaskType TypeOfTask
		{
			get { return TaskType.PUBLISH; }
		}

		/// <summary>The publish image.</summary>
		protected override Images.IMAGEID IconID
		{
			get { return Images.IMAGEID.GARRETRA_16X16_PUBLISH_TO_WEB; }
		}

		/// <summary>What is published and where (the publish wizard edits it).</summary>
		public Publisher thePublisher
		{
			get { return m_Publisher; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				m_Publisher = value;
			}
		}

		/// <summary>The code that records the publication in the log.</summary>
		public override string SubmitString
		{
			get
			{
				return string.Format("%put NOTE: Publishing \"{0}\" through the server {1}.;{2}", (string.IsNullOrEmpty(m_Publisher.Title) ? Label : m_Publisher.Title).Replace("\"", "'"),
					m_Publisher.SDSServer, Environment.NewLine);
			}
		}

		/// <summary>Writes the publisher.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			writer.WriteElementString("Publisher", m_Publisher.GetSerializationString());
		}

		/// <summary>Reads what WriteXml wrote.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			m_Publisher = new Publisher(ReadChildText(node, "Publisher", string.Empty));
		}
	}
}
