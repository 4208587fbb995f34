namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// The kind of work a submitable element does.
	/// </summary>
	public enum TaskType
	{
		/// <summary>A program the user writes (CodeTask).</summary>
		Code,
		/// <summary>An analysis task whose code is generated from its settings.</summary>
		TASK,
		GENERATEDCODING,
		APPEND,
		QUERY,
		SIMPLEQUERY,
		Export,
		SENDTOTASK,
		PUBLISH
	}
}
