using System;

namespace GARRETRA.EG.Controls
{
	public class PromptsListView
	{
	}
}
