using System;

namespace GARRETRA.EG.SDS.Model
{
	public interface IDatasetCopy
	{
	}
}
