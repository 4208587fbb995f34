using System.Collections.Generic;
using System.Xml;
using GARRETRA.EG.SDS;
using GARRETRA.EG.SDS.Model;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A stored process of the project: a program kept on the metadata server (DNA) with its settings,
	/// possibly made from a task of the project (Parent).
	/// </summary>
	public class StoredProcess : Element, IRunnable
	{
		/// <summary>Creates the element (used when reading a project file).</summary>
		protected StoredProcess()
		{
		}

		/// <summary>Creates a stored process in the given container.</summary>
		public StoredProcess(string label, string container) : base(label, container)
		{
		}

		/// <summary>Creates a stored process made from a task.</summary>
		public StoredProcess(SubmitableElement task) : base(task == null ? string.Empty : task.Label, task == null ? string.Empty : task.Container)
		{
			if (task != null)
			{
				ParentID = task.ID;
			}
		}

		/// <summary>A stored process.</summary>
		public override ElementType Type => ElementType.StoredProcess;

		/// <summary>The stored-process image.</summary>
		protected override Images.IMAGEID IconID => Images.IMAGEID.GARRETRA_16X16_STORED_PROCESS;

		/// <summary>The descriptor of the stored process on the metadata server; null until it is saved there.</summary>
		public string DNA { get; set; }

		/// <summary>The settings of the stored process (as the stored-process manager writes them).</summary>
		public string Settings { get; set; }

		/// <summary>The ID of the task it was made from; null when none.</summary>
		public string Parent => string.IsNullOrEmpty(ParentID) ? null : ParentID;

		/// <summary>True while it runs.</summary>
		public bool IsRunning { get; internal set; }

		/// <summary>True when it has code to run and is not running.</summary>
		public bool CanRun => !IsDisposed && !IsRunning && GetCode().Trim().Length > 0;

		/// <summary>The output data of its last run.</summary>
		public IList<Element> OutputDataList
		{
			get
			{
				List<Element> list = new List<Element>();
				if (Project != null)
				{
					foreach (Element child in Project.GetChildren(this))
					{
						if (child is ShortCutToData && child.ParentID == ID)
						{
							list.Add(child);
						}
					}
				}
				return list;
			}
		}

		/// <summary>The code the stored process runs: the code on the metadata server, else the code of its task.</summary>
		internal string GetCode()
		{
			if (!string.IsNullOrEmpty(DNA))
			{
				try
				{
					GARRETRA.EG.SDS.Model.StoredProcess remote = Base.FromDNA(DNA) as GARRETRA.EG.SDS.Model.StoredProcess;
					if (remote != null && !string.IsNullOrEmpty(remote.Code))
					{
						return remote.Code;
					}
				}
				catch (SDSException)
				{
				}
			}
			SubmitableElement task = GetParent() as SubmitableElement;
			return task == null ? string.Empty : task.SubmitString;
		}

		/// <summary>Writes the descriptor and the settings.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			writer.WriteElementString("DNA", DNA ?? string.Empty);
			writer.WriteElementString("Settings", Settings ?? string.Empty);
		}

		/// <summary>Reads the descriptor and the settings.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			DNA = ReadChildText(node, "DNA", null);
			Settings = ReadChildText(node, "Settings", null);
		}
	}
}
