using System;

namespace GARRETRA.EG.StoredProcessAuthoring
{
	public class StoredProcessManager
	{
	}
}
