// SKELETON
using System;

namespace GARRETRA.Shared.MSOffice
{
	public static class OfficeEnvironment
	{
	}
}
