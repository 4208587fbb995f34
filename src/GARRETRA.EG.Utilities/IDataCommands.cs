using System;

namespace GARRETRA.EG.Utilities
{
	public interface IDataCommands
	{
	}
}
