// SKELETON
using System;

namespace GARRETRA.Shared.Exceptions
{
	public class ObjectNotFoundException : Exception
	{
	}
}
