// Stand-in for the maker's prompt-definition library (com.garretra.prompts.definitions): the definition of one prompt.
using System;

namespace com.garretra.prompts.definitions
{
	/// <summary>
	/// The definition of a prompt: the name of the value it asks for, its text and its default value.
	/// </summary>
	public interface PromptDefinitionInterface
	{
		/// <summary>The name of the value (macro variable) the prompt sets.</summary>
		string Name { get; }

		/// <summary>The text shown to the user.</summary>
		string Prompt { get; }

		/// <summary>The value used when the user gives none.</summary>
		string DefaultValue { get; }
	}
}
