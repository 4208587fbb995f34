// SKELETON
using System;

namespace GARRETRA.Shared.AddIns
{
	public class AddInException : Exception
	{
	}
}
