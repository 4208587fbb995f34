namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// An element that can run (a task, a program, a stored process).
	/// </summary>
	public interface IRunnable
	{
		/// <summary>The unique ID of the element.</summary>
		string ID { get; }

		/// <summary>True when the element can run now.</summary>
		bool CanRun { get; }
	}
}
