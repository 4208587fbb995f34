using System;

namespace GARRETRA.EG.DataAccess.Credentials
{
	public delegate void DataSetPromptEventHandler(object sender, EventArgs e);
}
