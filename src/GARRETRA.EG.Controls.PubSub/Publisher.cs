using System;
using System.IO;
using System.Text;
using System.Xml;

namespace GARRETRA.EG.Controls.PubSub
{
	/// <summary>
	/// What a publish action publishes: the package of items, its title, the server its data and
	/// stored processes come from, and the output settings. Kept in projects as a serialization string.
	/// </summary>
	public class Publisher
	{
		/// <summary>
		/// Creates an empty publisher.
		/// </summary>
		public Publisher()
		{
			this.Title = string.Empty;
		}

		/// <summary>
		/// Recreates a publisher from the string GetSerializationString made.
		/// </summary>
		public Publisher(string serialization)
			: this()
		{
			if (string.IsNullOrEmpty(serialization))
				return;
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(serialization);
			XmlElement root = doc.DocumentElement;
			this.Title = root.GetAttribute("Title");
			this.SDSServer = root.HasAttribute("Server") ? root.GetAttribute("Server") : null;
			this.ODSStyle = root.HasAttribute("Style") ? root.GetAttribute("Style") : null;
			this.AutoEncoding = root.GetAttribute("AutoEncoding") == "true";
			XmlElement package = root["Package"];
			if (package != null)
			{
				if (package.GetAttribute("Kind") == "Report")
					this.PackageToPublish = new ReportPackage(this);
				else
					this.PackageToPublish = new LDAPPackage(this);
				this.PackageToPublish.Read(package);
			}
		}

		/// <summary>
		/// The package to publish (null until items are added).
		/// </summary>
		public PublishPackage PackageToPublish { get; set; }

		/// <summary>
		/// The title the package is published under.
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// The server the package's data and stored processes live on.
		/// </summary>
		public string SDSServer { get; set; }

		/// <summary>
		/// The style of the stored processes' output.
		/// </summary>
		public string ODSStyle { get; set; }

		/// <summary>
		/// True to let the stored processes choose their output encoding.
		/// </summary>
		public bool AutoEncoding { get; set; }

		/// <summary>
		/// The publisher's whole state as a string, for projects and for undoing wizard changes.
		/// </summary>
		public string GetSerializationString()
		{
			StringBuilder text = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true };
			using (XmlWriter writer = XmlWriter.Create(new StringWriter(text), settings))
			{
				writer.WriteStartElement("Publisher");
				writer.WriteAttributeString("Title", this.Title ?? string.Empty);
				if (this.SDSServer != null)
					writer.WriteAttributeString("Server", this.SDSServer);
				if (this.ODSStyle != null)
					writer.WriteAttributeString("Style", this.ODSStyle);
				writer.WriteAttributeString("AutoEncoding", XmlConvert.ToString(this.AutoEncoding));
				if (this.PackageToPublish != null)
				{
					writer.WriteStartElement("Package");
					writer.WriteAttributeString("Kind", this.PackageToPublish is ReportPackage ? "Report" : "LDAP");
					this.PackageToPublish.Write(writer);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			return text.ToString();
		}
	}
}
