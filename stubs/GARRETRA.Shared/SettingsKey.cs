// SKELETON
using System;

namespace GARRETRA.Shared
{
	public class SettingsKey
	{
	}
}
