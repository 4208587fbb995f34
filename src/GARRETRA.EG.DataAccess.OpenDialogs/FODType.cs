using System;

namespace GARRETRA.EG.DataAccess.OpenDialogs
{
	public enum FODType
	{
		ALLALLOWED,
		GARRETRAServerBinder,
		LOCALALLOWED,
		Local,
		LocalComputer,
		Project,
		Save,
		Server,
		Unknown
	}
}
