using System;

namespace GARRETRA.EG.ProjectElements
{
	public interface IExportable
	{
	}
}
