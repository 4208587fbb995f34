// Stand-in for the maker's GARRETRA.Shared library: ParameterWrapper, a project parameter (a prompted macro variable).
using System;
using com.garretra.prompts.definitions;

namespace GARRETRA.Shared.Parameters
{
	/// <summary>
	/// A project parameter: its prompt definition and its current value.
	/// </summary>
	public class ParameterWrapper : PromptDefinitionInterface
	{
		/// <summary>Makes a parameter; its value starts as the default.</summary>
		public ParameterWrapper(string name, string prompt, string defaultValue)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException("A parameter needs a name.", "name");
			}
			Name = name;
			Prompt = string.IsNullOrEmpty(prompt) ? name : prompt;
			DefaultValue = defaultValue ?? string.Empty;
			Value = DefaultValue;
		}

		/// <summary>The macro variable's name.</summary>
		public string Name { get; private set; }

		/// <summary>The prompt's text.</summary>
		public string Prompt { get; private set; }

		/// <summary>The default value.</summary>
		public string DefaultValue { get; private set; }

		/// <summary>The current value.</summary>
		public string Value { get; set; }

		/// <summary>Whether a stored process made from code that uses the parameter gets it as a prompt.</summary>
		public bool AutomaticallyIncludeInStoredProcess { get; set; }

		/// <summary>The parameter's prompt definition (the parameter itself).</summary>
		public PromptDefinitionInterface PromptDefinitionObj
		{
			get { return this; }
		}

		/// <summary>The name.</summary>
		public override string ToString()
		{
			return Name;
		}
	}
}
