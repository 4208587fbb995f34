// SKELETON
using System;

namespace GARRETRA.Shared.AddIns
{
	public interface ISASTaskDataDescriptor
	{
	}
}
