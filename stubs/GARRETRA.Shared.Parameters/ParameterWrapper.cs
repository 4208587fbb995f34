// SKELETON
using System;

namespace GARRETRA.Shared.Parameters
{
	public class ParameterWrapper
	{
	}
}
