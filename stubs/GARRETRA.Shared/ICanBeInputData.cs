// Stand-in for the maker's GARRETRA.Shared library: the interface of project items that a task can take as input data.
using System;

namespace GARRETRA.Shared
{
	/// <summary>
	/// A project item that can be the input data of a task (a data set on a server or a local data file).
	/// </summary>
	public interface ICanBeInputData
	{
		/// <summary>The name of the server that holds the data; empty for a local file.</summary>
		string Server { get; }

		/// <summary>The library (libref) of the data on its server; empty when not assigned.</summary>
		string Library { get; }

		/// <summary>The member (data set name) in its library.</summary>
		string Member { get; }

		/// <summary>True while a view of the data is open.</summary>
		bool IsOpen { get; }

		/// <summary>The object that reads and writes the data (the program's data source manager).</summary>
		object DataModel { get; }

		/// <summary>Opens the data for reading and returns its accessor (the data model).</summary>
		object GetOpenDataAccessor();

		/// <summary>True when the other item stands for the same data.</summary>
		bool IsSameData(ICanBeInputData other);

		/// <summary>Asks the user whether open views of the data may be closed before it is overwritten; false when not.</summary>
		bool ProtectAccessor();
	}
}
