// SKELETON
using System;

namespace GARRETRA.Shared.FileSelectionDialogs.Filespaces
{
	public class LocalFilespace
	{
	}
}
