// SKELETON
using System;

namespace GARRETRA.SharedUI.GraphicObjects
{
	public class GraphicView
	{
	}
}
