using System;

namespace GARRETRA.EG.Controls.PubSub
{
	public class ReportPackage
	{
	}
}
