// SKELETON
using System;

namespace GARRETRA.Shared.AddIns
{
	public class GARRETRATaskDataDescriptor
	{
	}
}
