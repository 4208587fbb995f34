// SKELETON
using System;

namespace GARRETRA.Shared
{
	public static class JmpInstallation
	{
	}
}
