// SKELETON
using System;

namespace GARRETRA.Shared
{
	public interface ICanBeInputData
	{
	}
}
