using System;

namespace GARRETRA.EG.Controls.StyleEditor
{
	public static class StyleLocations
	{
	}
}
