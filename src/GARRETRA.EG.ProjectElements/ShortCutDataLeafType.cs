using System;

namespace GARRETRA.EG.ProjectElements
{
	public enum ShortCutDataLeafType
	{
		OUTPUT_LIB,
		OUTPUT_WORK,
		Output
	}
}
