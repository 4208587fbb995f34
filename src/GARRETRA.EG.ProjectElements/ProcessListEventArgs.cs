using System;

namespace GARRETRA.EG.ProjectElements
{
	public class ProcessListEventArgs : EventArgs
	{
	}
}
