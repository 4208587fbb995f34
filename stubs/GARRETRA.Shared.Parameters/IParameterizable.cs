// Stand-in for the maker's GARRETRA.Shared library: the interface of items whose code refers to project parameters.
using System;

namespace GARRETRA.Shared.Parameters
{
	/// <summary>
	/// An item whose code refers to parameters (macro variables) that must have values before it runs.
	/// </summary>
	public interface IParameterizable
	{
		/// <summary>True when the item refers to at least one parameter.</summary>
		bool HasParameters { get; }

		/// <summary>The names of the parameters the item refers to.</summary>
		string[] ParameterNames { get; }
	}
}
