using System;

namespace GARRETRA.EG.ProjectElements
{
	public enum ContainerType
	{
		PRO,
		Pfd,
		ProcessFlowConcurrent,
		SCHEDULES
	}
}
