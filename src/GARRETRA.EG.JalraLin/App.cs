using System;

namespace GARRETRA.EG.JalraLin
{
	public static class App
	{
	}
}
