// SKELETON
using System;

namespace GARRETRA.Shared.FileSelectionDialogs.Utilities
{
	public class SaveAsPath
	{
	}
}
