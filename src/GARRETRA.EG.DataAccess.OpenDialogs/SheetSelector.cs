using System;

namespace GARRETRA.EG.DataAccess.OpenDialogs
{
	public class SheetSelector
	{
	}
}
