using System;

namespace GARRETRA.EG.DataAccess.Credentials
{
	public enum DataSetPassword
	{
		Alter
	}
}
