namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// The kind of a container of the project.
	/// </summary>
	public enum ContainerType
	{
		/// <summary>A process flow.</summary>
		Pfd,
		/// <summary>A process flow whose branches may run at the same time.</summary>
		ProcessFlowConcurrent,
		/// <summary>A standard project container (listed before the flows).</summary>
		PRO,
		/// <summary>The container that holds the schedules of the project.</summary>
		SCHEDULES
	}
}
