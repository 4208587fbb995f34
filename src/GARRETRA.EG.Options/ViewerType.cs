using System;

namespace GARRETRA.EG.Options
{
	public enum ViewerType
	{
		External,
		IEInEG,
		System,
		Unspecified
	}
}
