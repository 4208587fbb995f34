// SKELETON
using System;

namespace GARRETRA.SharedUI
{
	public static class UIHelperMethods
	{
	}
}
