using System;

namespace GARRETRA.EG.ProjectElements
{
	public static class Submitter
	{
	}
}
