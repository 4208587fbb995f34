// Stand-in for the maker's GARRETRA.SharedPrompting library: the interface of items that prompt for values before they run.
using System;

namespace GARRETRA.SharedPrompting
{
	/// <summary>
	/// An item that asks the user for prompt values before it runs.
	/// </summary>
	public interface ISupportPromptValues
	{
		/// <summary>True when the item has prompts to ask.</summary>
		bool HasPrompts { get; }
	}
}
