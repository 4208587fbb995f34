// SKELETON
using System;

namespace GARRETRA.Shared.AddIns
{
	public enum ErrorType
	{

	}
}
