using System;

namespace GARRETRA.EG.InstallInfo
{
	public class GARRETRAProductsHelper
	{
	}
}
