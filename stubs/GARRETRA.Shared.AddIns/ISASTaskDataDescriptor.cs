// Stand-in for the maker's GARRETRA.Shared.AddIns library: the description of a task's data location.
using System;

namespace GARRETRA.Shared.AddIns
{
	/// <summary>
	/// Where a task's data lives: server, library and member, with a label for display.
	/// </summary>
	public interface ISASTaskDataDescriptor
	{
		/// <summary>The server's name.</summary>
		string Server { get; }

		/// <summary>The library (libref).</summary>
		string Library { get; }

		/// <summary>The member (data set name).</summary>
		string Member { get; }

		/// <summary>The label shown for the data.</summary>
		string Label { get; }
	}
}
