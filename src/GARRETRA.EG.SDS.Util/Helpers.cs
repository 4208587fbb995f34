using System;
using GARRETRA.EG.SDS.Model;

namespace GARRETRA.EG.SDS.Util
{
	/// <summary>
	/// Helpers over the server model.
	/// </summary>
	public static class Helpers
	{
		/// <summary>
		/// The server an information map's data is read on: the server named in the map's schema path
		/// ("Server/Library"), else the default server. <paramref name="schemaPath"/> and
		/// <paramref name="schemaElementValue"/> receive the server's name and the library.
		/// </summary>
		/// <returns>The server, or null when none of the model fits.</returns>
		public static Server GetServerContextForMap(InformationMap map, ref string[] schemaPath, ref string[] schemaElementValue)
		{
			if (map == null)
			{
				throw new ArgumentNullException("map");
			}
			string serverName = Server.DefaultServerName;
			string library = string.Empty;
			string path = schemaPath != null && schemaPath.Length > 0 ? schemaPath[0] : null;
			if (!string.IsNullOrEmpty(path))
			{
				string[] parts = path.Split('/');
				serverName = parts[0];
				library = parts.Length > 1 ? parts[1] : string.Empty;
			}
			Server server = new Broker().Root.Servers[serverName] as Server;
			schemaPath = new[] { server == null ? string.Empty : server.Name };
			schemaElementValue = new[] { library };
			return server;
		}
	}
}
