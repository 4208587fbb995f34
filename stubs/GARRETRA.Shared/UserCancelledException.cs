// SKELETON
using System;

namespace GARRETRA.Shared
{
	public class UserCancelledException : Exception
	{
	}
}
