using System;

namespace GARRETRA.EG.ProjectElements
{
	public interface ITaskInput
	{
	}
}
