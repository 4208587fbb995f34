using System;

namespace GARRETRA.EG.DataAccess.Credentials
{
	public delegate void PromptEventHandler(object sender, EventArgs e);
}
