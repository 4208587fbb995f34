using System;

namespace GARRETRA.EG.Controls.EGProjectTreeView
{
	public struct EGTreeViewEventArgs
	{
	}
}
