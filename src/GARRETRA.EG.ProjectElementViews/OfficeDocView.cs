using System;

namespace GARRETRA.EG.ProjectElementViews
{
	public class OfficeDocView
	{
	}
}
