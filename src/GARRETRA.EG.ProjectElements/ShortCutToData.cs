using System;
using System.Xml;
using GARRETRA.Shared;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A shortcut to a data set: input data placed in a flow, or the output data of a task.
	/// </summary>
	public class ShortCutToData : ShortCutToElement, ICanBeInputData, ITaskInput
	{
		/// <summary>Creates the element (used when reading a project file).</summary>
		protected ShortCutToData()
		{
		}

		/// <summary>Creates a shortcut to the data, in the given container; output data name the task that writes it.</summary>
		public ShortCutToData(Data data, string container, ShortCutDataLeafType leafType, SubmitableElement producer) : base(data, container)
		{
			LeafType = leafType;
			if (producer != null)
			{
				ParentID = producer.ID;
			}
		}

		/// <summary>Input or output data.</summary>
		public ShortCutDataLeafType LeafType { get; private set; }

		private Data Data => ReferenceElement as Data;

		/// <summary>Where the data is; null when the data element is gone.</summary>
		public DNADecoder Decoder => Data == null ? null : Data.Decoder;

		/// <summary>The server of the data.</summary>
		public string Server => Data == null ? string.Empty : Data.Server;

		/// <summary>The library of the data.</summary>
		public string Library => Data == null ? string.Empty : Data.Library;

		/// <summary>The member of the data.</summary>
		public string Member => Data == null ? string.Empty : Data.Member;

		/// <summary>True when the data exists (output data exists once the task wrote it).</summary>
		public bool Exists => Data != null && Data.Exists();

		/// <summary>True while a view reads the data.</summary>
		public bool IsOpen => Data != null && Data.IsOpen;

		/// <summary>The reader of the data.</summary>
		public object DataModel => RequireData().DataModel;

		/// <summary>Opens the data for reading and returns its reader.</summary>
		public object GetOpenDataAccessor()
		{
			return RequireData().GetOpenDataAccessor();
		}

		/// <summary>True when the other item stands for the same data.</summary>
		public bool IsSameData(ICanBeInputData other)
		{
			return Data != null && Data.IsSameData(other);
		}

		/// <summary>See Data.ProtectAccessor.</summary>
		public bool ProtectAccessor()
		{
			return Data == null || Data.ProtectAccessor();
		}

		private Data RequireData()
		{
			if (Data == null)
			{
				throw new ElementException(ElementExceptionType.Missing, string.Format("The data of '{0}' is no longer in the project.", Label), this);
			}
			return Data;
		}

		/// <summary>Writes the role of the data.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("Leaf", LeafType.ToString());
			base.WriteXml(writer);
		}

		/// <summary>Reads the role of the data.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			ShortCutDataLeafType leaf;
			LeafType = Enum.TryParse(ReadAttribute(node, "Leaf", "Input"), out leaf) ? leaf : ShortCutDataLeafType.Input;
		}
	}
}
