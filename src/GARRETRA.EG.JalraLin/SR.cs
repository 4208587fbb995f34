using System;

namespace GARRETRA.EG.JalraLin
{
	internal static class SR
	{
	}
}
