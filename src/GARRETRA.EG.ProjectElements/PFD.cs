namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A process flow diagram: the container new programs, data and tasks go into.
	/// </summary>
	public class PFD : ContainerElement
	{
		/// <summary>Creates a process flow (used when reading a project file).</summary>
		protected PFD()
		{
		}

		/// <summary>Creates a process flow of the given kind (Pfd or ProcessFlowConcurrent).</summary>
		public PFD(ContainerType type, string label) : base(type, label)
		{
		}
	}
}
