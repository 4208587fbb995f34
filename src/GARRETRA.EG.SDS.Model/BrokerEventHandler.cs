using System;
using System.ComponentModel;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// Handles <see cref="Broker.BeforeServerDisconnect"/>: set <c>args.Cancel</c> to keep the server connected.
	/// </summary>
	public delegate void BrokerEventHandler(object sender, CancelEventArgs args);
}
