using System;

namespace GARRETRA.EG.StoredProcessAuthoring
{
	public enum StoredProcessManagerResult
	{
		Cancel,
		Save_Close,
		Save_Run
	}
}
