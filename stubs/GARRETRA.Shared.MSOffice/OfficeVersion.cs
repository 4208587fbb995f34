// SKELETON
using System;

namespace GARRETRA.Shared.MSOffice
{
	public enum OfficeVersion
	{
		UNKNOWN
	}
}
