// SKELETON
using System;

namespace GARRETRA.SharedImages
{
	public static class EGImages
	{
	}
}
