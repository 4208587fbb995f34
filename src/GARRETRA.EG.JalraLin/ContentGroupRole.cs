/*
 * Roles of view panels; neighbouring panels with equal label and role share one tab.
 */
using System;

namespace GARRETRA.EG.JalraLin
{
	public enum ContentGroupRole
	{
		CONDITIONALLOG,
		INPUTDATA,
		LOG,
		ODSRESULTS,
		/// <summary>
		/// ContentPanel.RemoveOutputDataPanels closes the panels with this role.
		/// </summary>
		OUTPUTDATA,
		UNKNOWN
	}
}
