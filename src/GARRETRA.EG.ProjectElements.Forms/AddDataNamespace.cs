using System;

namespace GARRETRA.EG.ProjectElements.Forms
{
	public enum AddDataNamespace
	{
		CreateNew
	}
}
