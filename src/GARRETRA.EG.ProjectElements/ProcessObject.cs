namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// One item of a list of things to run, with the project it belongs to.
	/// </summary>
	public class ProcessObject
	{
		/// <summary>Creates the item.</summary>
		public ProcessObject(IRunnable runnable, ProjectCollection project)
		{
			Runnable = runnable;
			Project = project;
		}

		/// <summary>The element to run.</summary>
		public IRunnable Runnable { get; private set; }

		/// <summary>The project the element belongs to.</summary>
		public ProjectCollection Project { get; private set; }
	}
}
