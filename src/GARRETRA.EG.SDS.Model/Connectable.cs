using System;
using log4net;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// A server the client connects to. Connecting and disconnecting raise the <see cref="Broker"/> events.
	/// </summary>
	public abstract class Connectable : Base
	{
		/// <summary>
		/// How a server identifies the user.
		/// </summary>
		public enum eLoginStyle
		{
			/// <summary>The login of this machine's user; nothing is asked.</summary>
			INTEGRATED,
			/// <summary>A user name and password are asked (<see cref="Broker.CredentialsRequired"/>).</summary>
			USER_PASSWORD
		}

		private static readonly ILog _logger = LogManager.GetLogger(typeof(Connectable));
		private readonly object m_Lock = new object();
		/// <summary>
		/// Volatile so that the checks made outside the lock see the latest value.
		/// </summary>
		private volatile bool m_IsConnected;
		private volatile bool m_IsPending;

		/// <summary>Creates the server object (not connected).</summary>
		protected Connectable(string name, string host, eLoginStyle loginStyle)
			: base(name, null)
		{
			Host = host;
			LoginStyle = loginStyle;
		}

		/// <summary>The machine the server runs on.</summary>
		public string Host { get; private set; }

		/// <summary>How the server identifies the user.</summary>
		public eLoginStyle LoginStyle { get; private set; }

		/// <summary>Whether a session is open.</summary>
		public bool IsConnected
		{
			get { return m_IsConnected; }
		}

		/// <summary>Whether a connection is being made.</summary>
		public bool IsPending
		{
			get { return m_IsPending; }
		}

		/// <summary>
		/// Opens the session unless it is open. Raises <see cref="Broker.StateChanged"/> when it starts and when it ends.
		/// </summary>
		/// <exception cref="SDSException">The connection failed or the user cancelled the login.</exception>
		public void Connect()
		{
			// Quick return without the lock. The check is made again inside the lock.
			if (m_IsConnected)
			{
				return;
			}
			string user = Environment.UserName;
			string password = string.Empty;
			// Credentials are asked before the lock so a login dialog never holds it. If another
			// thread connects meanwhile, the recheck returns and the entered login goes unused.
			if (LoginStyle == eLoginStyle.USER_PASSWORD)
			{
				if (!Broker.OnCredentialsRequired(this, ref user, ref password))
				{
					throw new SDSException(eErrorCodes.USER_CANCELLED, string.Format("The connection to {0} was cancelled.", Name));
				}
			}
			lock (m_Lock)
			{
				if (m_IsConnected)
				{
					return;
				}
				// StateChanged is raised twice: once with IsPending true, then with it false in
				// finally, whether the connection worked or not.
				m_IsPending = true;
				Broker.OnStateChanged(this);
				try
				{
					DoConnect(user, password);
					// Set only after DoConnect returns, so a failure leaves the server
					// disconnected.
					m_IsConnected = true;
				}
				catch (Exception e)
				{
					_logger.Error("Connect() - cannot connect to " + Name, e);
					// An SDSException passes through as it is. Anything else is wrapped as
					// CONNECT_FAILED with the original as its inner exception.
					throw e as SDSException ?? new SDSException(eErrorCodes.CONNECT_FAILED, string.Format("Cannot connect to {0}: {1}", Name, e.Message), e);
				}
				finally
				{
					m_IsPending = false;
					Broker.OnStateChanged(this);
				}
			}
		}

		/// <summary>
		/// Closes the session, unless a <see cref="Broker.BeforeServerDisconnect"/> handler cancels.
		/// </summary>
		/// <returns>False when a handler kept the server connected.</returns>
		public bool Disconnect()
		{
			if (!m_IsConnected)
			{
				return true;
			}
			// A handler can veto the disconnect. The flag and the session are then left untouched.
			if (!Broker.OnBeforeServerDisconnect(this))
			{
				return false;
			}
			lock (m_Lock)
			{
				// The flag is cleared before DoDisconnect, so the server counts as disconnected
				// even if DoDisconnect throws. In that case no events are raised.
				m_IsConnected = false;
				DoDisconnect();
			}
			// The events are raised outside the lock.
			Broker.OnStateChanged(this);
			Broker.OnAfterServerDisconnect(this);
			return true;
		}

		/// <summary>Closes the session without asking or telling anyone (the program is ending).</summary>
		internal void Close()
		{
			lock (m_Lock)
			{
				if (m_IsConnected)
				{
					m_IsConnected = false;
					DoDisconnect();
				}
			}
		}

		/// <summary>Opens the session with the login: the one the user entered, or this machine's user.</summary>
		protected abstract void DoConnect(string user, string password);

		/// <summary>Closes the session.</summary>
		protected abstract void DoDisconnect();
	}
}
