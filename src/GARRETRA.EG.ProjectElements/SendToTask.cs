using System;
using System.Collections.Specialized;
using System.Text;
using System.Xml;
using GARRETRA.Shared;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>A flow step that sends the content of an element by e-mail, as an attachment, to the recipients it holds.</summary>
	public class SendToTask : SourceElementTask
	{
		private string m_To = string.Empty;
		private string m_Cc = string.Empty;
		private string m_Subject = string.Empty;
		private string m_Message = string.Empty;

		/// <summary>Creates the task (used when reading a project file).</summary>
		protected SendToTask()
		{
		}

		/// <summary>Creates the e-mail step for <paramref name="source"/> in the given container.</summary>
		public SendToTask(Element source, string container, ProjectCollection project)
			: base(source, project == null ? "Send To" : project.GetDefaultTaskName(TaskType.SENDTOTASK), container)
		{
			m_Subject = source.Label;
		}

		/// <summary>An e-mail step.</summary>
		public override TaskType TypeOfTask
		{
			get { return TaskType.SENDTOTASK; }
		}

		/// <summary>The e-mail image.</summary>
		protected override Images.IMAGEID IconID
		{
			get { return Images.IMAGEID.EmailAsStep; }
		}

		/// <summary>The recipients, separated by semicolons or commas.</summary>
		public string To
		{
			get { return m_To; }
			set { m_To = value ?? string.Empty; }
		}

		/// <summary>The copy recipients, separated by semicolons or commas.</summary>
		public string Cc
		{
			get { return m_Cc; }
			set { m_Cc = value ?? string.Empty; }
		}

		/// <summary>The subject of the mail.</summary>
		public string Subject
		{
			get { return m_Subject; }
			set { m_Subject = value ?? string.Empty; }
		}

		/// <summary>The text of the mail.</summary>
		public string Message
		{
			get { return m_Message; }
			set { m_Message = value ?? string.Empty; }
		}

		/// <summary>True when the user asked, in the wizard, to send the mail as soon as it closes.</summary>
		public bool SendMailNow { get; set; }

		/// <summary>
		/// Prepares the run with the current settings: links the source into the task and writes the code that records
		/// the mail in the log.
		/// </summary>
		/// <exception cref="InvalidOperationException">There is no recipient, or the source is gone.</exception>
		public void SetupJobRecipe(ProjectCollection project)
		{
			Element source = RequireSource();
			if (Split(m_To).Count == 0)
			{
				throw new InvalidOperationException(string.Format("'{0}' has no recipient.", Label));
			}
			LinkSource();
			StringBuilder code = new StringBuilder();
			code.AppendFormat("/* E-mail of {0} */", source.Label.Replace("*/", "* /")).AppendLine();
			code.AppendFormat("%put NOTE: {0} was sent to {1}.;", source.Label.Replace(";", ","), Quote(m_To.Replace(";", ","))).AppendLine();
			SubmitString = code.ToString();
		}

		/// <summary>Sends the mail with the source's content attached.</summary>
		/// <exception cref="MapiException">No mail interface is available.</exception>
		protected internal override void PrepareRun()
		{
			Element source = RequireSource();
			StringCollection attachments = new StringCollection();
			attachments.Add(source.GetContentFile());
			SendToEMail.Send(attachments, source.Label, m_Subject, m_Message, Split(m_To), Split(m_Cc), new StringCollection(),
				string.Empty, string.Empty, false);
		}

		/// <summary>The addresses of a list separated by semicolons or commas.</summary>
		internal static StringCollection Split(string addresses)
		{
			StringCollection list = new StringCollection();
			foreach (string address in addresses.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (address.Trim().Length > 0)
				{
					list.Add(address.Trim());
				}
			}
			return list;
		}

		/// <summary>Writes the mail settings.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			writer.WriteElementString("To", m_To);
			writer.WriteElementString("Cc", m_Cc);
			writer.WriteElementString("Subject", m_Subject);
			writer.WriteElementString("Message", m_Message);
		}

		/// <summary>Reads what WriteXml wrote.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			m_To = ReadChildText(node, "To", string.Empty);
			m_Cc = ReadChildText(node, "Cc", string.Empty);
			m_Subject = ReadChildText(node, "Subject", string.Empty);
			m_Message = ReadChildText(node, "Message", string.Empty);
		}
	}
}
