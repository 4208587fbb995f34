// SKELETON
using System;

namespace GARRETRA.Shared.AddIns
{
	public enum ApplicationName
	{
		ENTERPRISE_GUIDE
	}
}
