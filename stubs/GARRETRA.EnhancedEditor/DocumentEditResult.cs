// SKELETON
using System;

namespace GARRETRA.EnhancedEditor
{
	public enum DocumentEditResult
	{
		ReadOnly
	}
}
