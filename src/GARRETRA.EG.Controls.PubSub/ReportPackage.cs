using System;
using System.Collections;
using System.Xml;

namespace GARRETRA.EG.Controls.PubSub
{
	/// <summary>
	/// A package holding one report content (.srx) and how it is to be published.
	/// </summary>
	public class ReportPackage : PublishPackage
	{
		/// <summary>
		/// Creates an empty report package of the given publisher.
		/// </summary>
		public ReportPackage(Publisher publisher)
			: base(publisher)
		{
		}

		/// <summary>
		/// The icons the report uses, by key.
		/// </summary>
		public IDictionary Icons { get; set; }

		/// <summary>
		/// True to send the style sheet with the report.
		/// </summary>
		public bool SendStyleSheet { get; set; }

		/// <summary>
		/// The style sheet sent with the report (a file path or an address).
		/// </summary>
		public string StyleSheet { get; set; }

		/// <summary>
		/// The report mixes static results and stored process results.
		/// </summary>
		public bool IsHybridCompositeDocument { get; set; }

		/// <summary>
		/// The report holds only static results.
		/// </summary>
		public bool IsReportStatic { get; set; }

		/// <summary>
		/// The report is composed of several results.
		/// </summary>
		public bool IsCompositeReport { get; set; }

		internal override void Write(XmlWriter writer)
		{
			writer.WriteAttributeString("SendStyleSheet", XmlConvert.ToString(this.SendStyleSheet));
			if (this.StyleSheet != null)
				writer.WriteAttributeString("StyleSheet", this.StyleSheet);
			writer.WriteAttributeString("Hybrid", XmlConvert.ToString(this.IsHybridCompositeDocument));
			writer.WriteAttributeString("Static", XmlConvert.ToString(this.IsReportStatic));
			writer.WriteAttributeString("Composite", XmlConvert.ToString(this.IsCompositeReport));
			base.Write(writer);
		}

		internal override void Read(XmlElement node)
		{
			this.SendStyleSheet = node.GetAttribute("SendStyleSheet") == "true";
			this.StyleSheet = node.HasAttribute("StyleSheet") ? node.GetAttribute("StyleSheet") : null;
			this.IsHybridCompositeDocument = node.GetAttribute("Hybrid") == "true";
			this.IsReportStatic = node.GetAttribute("Static") == "true";
			this.IsCompositeReport = node.GetAttribute("Composite") == "true";
			base.Read(node);
		}
	}
}
