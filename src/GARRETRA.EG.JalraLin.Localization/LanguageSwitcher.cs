using System;

namespace GARRETRA.EG.JalraLin.Localization
{
	public static class LanguageSwitcher
	{
	}
}
