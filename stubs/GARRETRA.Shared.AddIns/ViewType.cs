// SKELETON
using System;

namespace GARRETRA.Shared.AddIns
{
	public enum ViewType
	{
		NaturalLanguage
	}
}
