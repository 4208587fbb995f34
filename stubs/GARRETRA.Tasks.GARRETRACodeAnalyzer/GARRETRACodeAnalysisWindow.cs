// SKELETON
using System;

namespace GARRETRA.Tasks.GARRETRACodeAnalyzer
{
	public class GARRETRACodeAnalysisWindow
	{
	}
}
