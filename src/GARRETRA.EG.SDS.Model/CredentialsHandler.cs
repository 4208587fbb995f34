using System;
using GARRETRA.EG.DataAccess.Credentials;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// Handles <see cref="Broker.CredentialsRequired"/>: fills in the user and password, or sets <paramref name="fCanceled"/>.
	/// </summary>
	public delegate void CredentialsHandler(object sender, Resource resource, Connectable.eLoginStyle style,
		ref string user, ref string password, out bool fCanceled);
}
