// Stand-in for the maker's GARRETRA.Shared.AddIns library: AddIn, what the registry knows of one installed add-in.
using System;

namespace GARRETRA.Shared.AddIns
{
	/// <summary>
	/// One installed add-in (task).
	/// </summary>
	public class AddIn : ISASAddInElementInfo
	{
		internal AddIn(bool standardCategory, bool supportsTemplates, ViewType[] viewTypes)
		{
			StandardCategory = standardCategory;
			SupportsTemplates = supportsTemplates;
			ViewTypes = viewTypes ?? new ViewType[0];
		}

		/// <summary>The CLSID of the add-in.</summary>
		public string Clsid { get; internal set; }

		/// <summary>The menu text of the add-in.</summary>
		public string Name { get; internal set; }

		/// <summary>The task menu the add-in belongs to ("Data", "Describe", "Graph", "ANOVA", ...; empty for custom add-ins).</summary>
		public string Category { get; internal set; }

		/// <summary>The views the add-in offers (a wizard offers more than one).</summary>
		public ViewType[] ViewTypes { get; private set; }

		/// <summary>True for the product's own tasks.</summary>
		public bool StandardCategory { get; private set; }

		/// <summary>True when the task can be saved as a template.</summary>
		public bool SupportsTemplates { get; private set; }

		private string Culture { get; set; }

		/// <summary>Selects the culture of the add-in's texts.</summary>
		public void CultureInfo(string cultureName)
		{
			Culture = cultureName ?? string.Empty;
		}
	}
}
