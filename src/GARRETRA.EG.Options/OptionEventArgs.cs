using System;

namespace GARRETRA.EG.Options
{
	public class OptionEventArgs : EventArgs
	{
	}
}
