using System;

namespace GARRETRA.EG.DataAccess
{
	public class NewDataWizard
	{
	}
}
