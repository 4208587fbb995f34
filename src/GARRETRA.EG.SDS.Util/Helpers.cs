using System;

namespace GARRETRA.EG.SDS.Util
{
	public static class Helpers
	{
	}
}
