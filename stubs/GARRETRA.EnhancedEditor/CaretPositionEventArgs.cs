// SKELETON
using System;

namespace GARRETRA.EnhancedEditor
{
	public class CaretPositionEventArgs : EventArgs
	{
	}
}
