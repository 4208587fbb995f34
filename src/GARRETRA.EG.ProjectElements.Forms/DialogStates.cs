using System;

namespace GARRETRA.EG.ProjectElements.Forms
{
	/// <summary>How the ordered list dialog was closed with OK.</summary>
	public enum DialogStates
	{
		/// <summary>The user asked to run the list.</summary>
		Normal,
		/// <summary>The user only saved the changes to the list.</summary>
		SaveOnly
	}
}
