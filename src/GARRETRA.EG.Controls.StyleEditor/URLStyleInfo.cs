using System;

namespace GARRETRA.EG.Controls.StyleEditor
{
	public class URLStyleInfo
	{
	}
}
