using System;
using System.Xml;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// The log of a run (child of the task or program that ran), or the project log that collects
	/// the logs of every run while it is enabled.
	/// </summary>
	public class Log : TextElement
	{
		internal const string ProjectLogLabel = "Project Log";

		/// <summary>Creates the element (used when reading a project file).</summary>
		protected Log()
		{
		}

		/// <summary>Creates the log of the given element (or the project log).</summary>
		internal Log(string label, Element producer, bool isProjectLog) : base(label, producer == null ? string.Empty : producer.Container)
		{
			if (producer != null)
			{
				ParentID = producer.ID;
			}
			IsProjectLog = isProjectLog;
		}

		/// <summary>Log, or ProjectLog for the project log.</summary>
		public override ElementType Type => IsProjectLog ? ElementType.ProjectLog : ElementType.Log;

		/// <summary>The log image.</summary>
		protected override Images.IMAGEID IconID => Images.IMAGEID.TEXT;

		/// <summary>True for the project log.</summary>
		public bool IsProjectLog { get; private set; }

		/// <summary>True for the log of the condition evaluated before a run.</summary>
		public bool IsDecisionLog { get; internal set; }

		/// <summary>For the project log: true while runs are recorded in it.</summary>
		public bool Enabled { get; set; }

		/// <summary>log.</summary>
		public override string DefaultExtension => "log";

		/// <summary>Removes the text of the log.</summary>
		public void ClearLog()
		{
			Text = string.Empty;
			OnUpdateView(EventArgs.Empty);
		}

		/// <summary>Adds text at the end of the log.</summary>
		internal void Append(string text)
		{
			string current = Text;
			Text = current.Length == 0 || current.EndsWith("\n", StringComparison.Ordinal) ? current + text : current + Environment.NewLine + text;
			OnUpdateView(EventArgs.Empty);
		}

		/// <summary>Writes the flags.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			if (Enabled)
			{
				writer.WriteAttributeString("Enabled", "true");
			}
			if (IsDecisionLog)
			{
				writer.WriteAttributeString("Conditional", "true");
			}
			if (IsProjectLog)
			{
				writer.WriteAttributeString("ProjectLog", "true");
			}
			base.WriteXml(writer);
		}

		/// <summary>Reads the flags.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			Enabled = ReadAttribute(node, "Enabled", null) == "true";
			IsDecisionLog = ReadAttribute(node, "Conditional", null) == "true";
			IsProjectLog = ReadAttribute(node, "ProjectLog", null) == "true";
		}
	}
}
