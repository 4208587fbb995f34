using System;

namespace GARRETRA.EG.Controls
{
	public class EGStatusBar
	{
	}
}
