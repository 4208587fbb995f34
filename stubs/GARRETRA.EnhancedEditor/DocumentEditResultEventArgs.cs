// SKELETON
using System;

namespace GARRETRA.EnhancedEditor
{
	public class DocumentEditResultEventArgs : EventArgs
	{
	}
}
