using System;

namespace GARRETRA.EG.Utilities
{
	public static class SendToJmpHelper
	{
	}
}
