namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// How a file added to the project is opened.
	/// </summary>
	public enum OpenAs
	{
		Default,
		File,
		OpenAsData,
		Frame,
		External,
		OpenAsOnDemandLog,
		Excel,
		HTML
	}
}
