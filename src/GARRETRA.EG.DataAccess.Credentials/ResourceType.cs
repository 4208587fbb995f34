using System;

namespace GARRETRA.EG.DataAccess.Credentials
{
	public enum ResourceType
	{
		DataSet
	}
}
