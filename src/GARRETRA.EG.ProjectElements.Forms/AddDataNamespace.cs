using System;

namespace GARRETRA.EG.ProjectElements.Forms
{
	/// <summary>How data chosen in the open dialog is added to the project.</summary>
	public enum AddDataNamespace
	{
		/// <summary>As a new data element.</summary>
		CreateNew
	}
}
