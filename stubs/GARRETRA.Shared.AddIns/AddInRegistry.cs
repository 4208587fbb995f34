// SKELETON
using System;

namespace GARRETRA.Shared.AddIns
{
	public class AddInRegistry
	{
	}
}
