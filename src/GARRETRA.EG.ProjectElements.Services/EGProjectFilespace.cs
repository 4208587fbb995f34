using System.Collections.Generic;
using GARRETRA.Shared;
using GARRETRA.Shared.FileSelectionDialogs.Filespaces;

namespace GARRETRA.EG.ProjectElements.Services
{
	/// <summary>
	/// The open project as a place the file dialogs browse: its elements of the kinds shown, as
	/// descriptors of project elements (Name = label, ElementUniqueID = ID).
	/// </summary>
	public class EGProjectFilespace : Filespace
	{
		/// <summary>"Project".</summary>
		public override string Name => "Project";

		/// <summary>The project browsed.</summary>
		public ProjectCollection Project { get; set; }

		/// <summary>The kinds of element shown (GARRETRAProgram: programs; TaskCode: the code of tasks); null shows every kind.</summary>
		public List<ElementType> TypesShown { get; set; }

		/// <summary>True to show only elements that can be input data.</summary>
		public bool DataOnly { get; set; }

		/// <summary>True when the dialog's file-type filter does not apply to the project's items (they have no extension).</summary>
		public bool IgnoreFilterString { get; set; }

		/// <summary>The shown elements of the project (the project has no sub-locations).</summary>
		protected internal override IList<DNADecoder> GetItems(DNADecoder location)
		{
			List<DNADecoder> items = new List<DNADecoder>();
			if (Project == null || location != null)
			{
				return items;
			}
			foreach (Element element in Project.GetElementList())
			{
				if (IsShown(element))
				{
					DNADecoder item = new DNADecoder(DNADecoder.eTypes.StoredProcessComponentOrProgram, element.Label, 1);
					item.SetProperty(DNADecoder.eProperties.ElementUniqueID, element.ID);
					items.Add(item);
				}
			}
			return items;
		}

		/// <summary>Project items are not containers.</summary>
		protected internal override bool IsContainer(DNADecoder item)
		{
			return false;
		}

		private bool IsShown(Element element)
		{
			if (DataOnly && !(element is ICanBeInputData))
			{
				return false;
			}
			if (TypesShown == null)
			{
				return true;
			}
			foreach (ElementType type in TypesShown)
			{
				if (Matches(element, type))
				{
					return true;
				}
			}
			return false;
		}

		private static bool Matches(Element element, ElementType type)
		{
			switch (type)
			{
				case ElementType.GARRETRAProgram:
					return element is CodeTask;
				case ElementType.TaskCode:
					return element is SubmitableElement && !(element is CodeTask);
				case ElementType.ShortCutToData:
					return element is ShortCutToData;
				default:
					return element.Type == type;
			}
		}
	}
}
