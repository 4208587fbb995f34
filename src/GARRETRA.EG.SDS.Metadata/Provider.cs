using System;
using GARRETRAInterop;

namespace GARRETRA.EG.SDS.Metadata
{
	/// <summary>
	/// A metadata profile: the metadata server to connect to and the user.
	/// </summary>
	public class Provider
	{
		/// <summary>The port metadata servers listen on by default.</summary>
		public const int DefaultPort = 8561;

		private MetadataServer m_Session;

		/// <summary>Creates a profile.</summary>
		public Provider(string name, string host, int port, string user)
		{
			Name = name;
			Host = host;
			Port = port;
			User = user;
			Password = string.Empty;
		}

		/// <summary>The profile's name.</summary>
		public string Name { get; set; }

		/// <summary>The metadata server's machine.</summary>
		public string Host { get; set; }

		/// <summary>The metadata server's port.</summary>
		public int Port { get; set; }

		/// <summary>The user name.</summary>
		public string User { get; set; }

		/// <summary>The password (never saved).</summary>
		public string Password { get; set; }

		/// <summary>Whether a session with the metadata server is open.</summary>
		public bool IsConnected
		{
			get { return m_Session != null; }
		}

		/// <summary>The open session, or null.</summary>
		internal MetadataServer Session
		{
			get { return m_Session; }
		}

		/// <summary>Opens a session with the metadata server.</summary>
		/// <exception cref="MetadataException">CONNECT_FAILED when the server does not answer.</exception>
		public virtual void Connect()
		{
			if (m_Session != null)
			{
				return;
			}
			try
			{
				m_Session = MetadataServer.Connect(Host, Port, User, Password);
			}
			catch (Exception e)
			{
				throw new MetadataException(GARRETRA.EG.SDS.eErrorCodes.CONNECT_FAILED, e.Message, e);
			}
		}

		/// <summary>Closes the session.</summary>
		public void Disconnect()
		{
			m_Session = null;
		}

		/// <summary>The profile's name.</summary>
		public override string ToString()
		{
			return Name;
		}
	}
}
