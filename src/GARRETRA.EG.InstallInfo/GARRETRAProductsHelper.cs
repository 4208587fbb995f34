using System;
using System.Text.RegularExpressions;
using log4net;
using GARRETRA.EG.SDS.Model;
using GARRETRA.Shared;

namespace GARRETRA.EG.InstallInfo
{
	/// <summary>
	/// Facts about the licensed products, as the analytics servers report them.
	/// </summary>
	public class GARRETRAProductsHelper
	{
		/// <summary>
		/// The code whose log reports the server's licence.
		/// </summary>
		internal const string SetinitCode = "proc setinit; run;";

		private static readonly ILog _logger = LogManager.GetLogger(typeof(GARRETRAProductsHelper));
		private static readonly Regex s_SiteNumber = new Regex(@"^\s*Site number:\s*(\d+)\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

		/// <summary>
		/// Asks the server for its licence report and takes the site number it states as
		/// <see cref="SharedEnvironment.SiteNumber"/>. When the server states none, nothing
		/// changes: no site number is made up.
		/// </summary>
		/// <returns>the site number found, or null</returns>
		public static string DiscoverSiteNumber(Server server)
		{
			if (server == null)
			{
				throw new ArgumentNullException("server");
			}
			try
			{
				string siteNumber = SiteNumberInLog(server.GARRETRAWorkspace().Submit(SetinitCode));
				if (siteNumber == null)
				{
					_logger.InfoFormat("Server {0} reported no site number.", server.Name);
					return null;
				}
				SharedEnvironment.SiteNumber = siteNumber;
				return siteNumber;
			}
			catch (Exception ex)
			{
				_logger.Warn("Could not ask server " + server.Name + " for its site number.", ex);
				return null;
			}
		}

		/// <summary>
		/// The site number a licence report states ("Site number: nnn"), or null.
		/// </summary>
		internal static string SiteNumberInLog(string log)
		{
			Match match = s_SiteNumber.Match(log ?? string.Empty);
			return match.Success ? match.Groups[1].Value : null;
		}
	}
}
