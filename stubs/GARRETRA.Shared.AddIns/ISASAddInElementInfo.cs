// Stand-in for the maker's GARRETRA.Shared.AddIns library: what the add-in registry tells about one installed add-in.
using System;

namespace GARRETRA.Shared.AddIns
{
	/// <summary>
	/// The registry's description of one add-in (task).
	/// </summary>
	public interface ISASAddInElementInfo
	{
		/// <summary>True for the product's own tasks, false for custom ones.</summary>
		bool StandardCategory { get; }

		/// <summary>True when the task can be saved as a task template.</summary>
		bool SupportsTemplates { get; }

		/// <summary>Selects the culture (e.g. "en-US") in which the add-in's texts are read.</summary>
		void CultureInfo(string cultureName);
	}
}
