// SKELETON
using System;

namespace GARRETRA.Shared.Parameters
{
	public static class ParameterHelper
	{
	}
}
