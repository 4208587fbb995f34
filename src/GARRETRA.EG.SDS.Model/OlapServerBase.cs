using System;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// An OLAP server that cubes are read from. None runs on this machine, so connecting fails.
	/// </summary>
	public class OlapServerBase : Connectable
	{
		/// <summary>Creates the OLAP server object (not connected).</summary>
		public OlapServerBase(string name, string host)
			: base(name, host, eLoginStyle.INTEGRATED)
		{
		}

		/// <summary>DNA type of an OLAP server.</summary>
		protected internal override string DNAType
		{
			get { return "OlapServer"; }
		}

		/// <summary>Fails: the stand-in servers include no OLAP server.</summary>
		protected override void DoConnect(string user, string password)
		{
			// Always throws CONNECT_FAILED naming the host, so no OLAP session ever opens and
			// DoDisconnect has nothing to release.
			throw new SDSException(eErrorCodes.CONNECT_FAILED, string.Format("No OLAP server answers at {0}.", Host));
		}

		/// <summary>Nothing to close.</summary>
		protected override void DoDisconnect()
		{
		}
	}
}
