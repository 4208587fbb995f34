// SKELETON
using System;

namespace GARRETRA.Shared
{
	public class MapiException : Exception
	{
	}
}
