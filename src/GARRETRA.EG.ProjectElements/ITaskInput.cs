namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// An element that a task can take as its input data.
	/// </summary>
	public interface ITaskInput
	{
		/// <summary>The unique ID of the element.</summary>
		string ID { get; }
	}
}
