using System;

namespace GARRETRA.EG.SDS.Model
{
	public delegate void CredentialsHandler(object sender, EventArgs e);
}
