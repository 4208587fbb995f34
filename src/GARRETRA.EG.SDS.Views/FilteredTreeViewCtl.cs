using System;

namespace GARRETRA.EG.SDS.Views
{
	public class FilteredTreeViewCtl
	{
	}
}
