using System;

namespace GARRETRA.EG.ProjectElements.Forms
{
	public enum DialogStates
	{
		Normal
	}
}
