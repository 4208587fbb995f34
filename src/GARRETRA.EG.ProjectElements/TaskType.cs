using System;

namespace GARRETRA.EG.ProjectElements
{
	public enum TaskType
	{
		APPEND,
		CODING,
		Code,
		EXPORTTASK,
		Export,
		GARRETRA,
		GENERATEDCODING,
		PUBLISH,
		QUERY,
		SENDTOTASK,
		SIMPLEQUERY,
		Script,
		TASK
	}
}
