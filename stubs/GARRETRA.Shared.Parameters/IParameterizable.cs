// SKELETON
using System;

namespace GARRETRA.Shared.Parameters
{
	public interface IParameterizable
	{
	}
}
