using System;

namespace GARRETRA.EG.Options.Forms
{
	public class OptionsGeneralPanel
	{
	}
}
