// SKELETON
using System;

namespace GARRETRA.Report.Viewer
{
	public class GARRETRAReportView
	{
	}
}
