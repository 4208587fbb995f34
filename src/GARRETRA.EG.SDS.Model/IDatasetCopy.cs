using System;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// The application's handler that copies a data set dropped on a library (set in <see cref="Broker.DatasetCopy"/>).
	/// </summary>
	public interface IDatasetCopy
	{
		/// <summary>DNA of the data set to copy.</summary>
		string SourceDNA { set; }

		/// <summary>DNA of the place it goes to (a library or a data set).</summary>
		string DestDNA { set; }

		/// <summary>The source's table name.</summary>
		string TableName { get; }

		/// <summary>Whether the source is data that can be copied.</summary>
		bool IsData { get; }

		/// <summary>Copies the source to the destination.</summary>
		void Copy();
	}
}
