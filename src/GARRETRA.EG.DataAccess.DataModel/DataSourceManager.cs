using System;

namespace GARRETRA.EG.DataAccess.DataModel
{
	public class DataSourceManager
	{
	}
}
