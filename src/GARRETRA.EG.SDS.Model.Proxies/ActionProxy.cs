using System;

namespace GARRETRA.EG.SDS.Model.Proxies
{
	public static class ActionProxy
	{
	}
}
