using System;

namespace GARRETRA.EG.ProjectElements
{
	public class Element
	{
	}
}
