using System;
using System.Collections.Generic;
using System.Xml;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A container of the project: a process flow, or a standard container (schedules, project items).
	/// The elements it holds carry its ID in their Container property.
	/// </summary>
	public class ContainerElement : Element
	{
		/// <summary>Creates a container (used when reading a project file).</summary>
		protected ContainerElement()
		{
		}

		/// <summary>Creates a container of the given kind.</summary>
		public ContainerElement(ContainerType type, string label) : base(label, string.Empty)
		{
			TypeOfContainer = type;
		}

		/// <summary>The kind of container.</summary>
		public ContainerType TypeOfContainer { get; private set; }

		/// <summary>A process flow.</summary>
		public override ElementType Type => ElementType.ProcessFlow;

		/// <summary>The process-flow image.</summary>
		protected override Images.IMAGEID IconID => Images.IMAGEID.GARRETRA_16X16_PROCESS_FLOW;

		/// <summary>
		/// The runnable elements of the container, in the order they must run: an element comes after
		/// every runnable element it depends on (through links or as output of another).
		/// </summary>
		public ProcessObject[] GetProcessList()
		{
			List<ProcessObject> list = new List<ProcessObject>();
			if (Project == null)
			{
				return list.ToArray();
			}
			List<Element> ordered = Project.OrderByDependencies(Project.GetAllElementsInContainer(ID));
			foreach (Element element in ordered)
			{
				IRunnable runnable = element as IRunnable;
				if (runnable != null)
				{
					list.Add(new ProcessObject(runnable, Project));
				}
			}
			return list.ToArray();
		}

		/// <summary>Writes the kind of container.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("ContainerType", TypeOfContainer.ToString());
			base.WriteXml(writer);
		}

		/// <summary>Reads the kind of container.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			ContainerType type;
			if (Enum.TryParse(ReadAttribute(node, "ContainerType", "Pfd"), out type))
			{
				TypeOfContainer = type;
			}
		}
	}
}
