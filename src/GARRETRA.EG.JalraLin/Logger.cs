using log4net;

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// Timing log of the shell (Debug builds): how long a step of building a view took.
	/// </summary>
	internal static class Logger
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(Logger));

		/// <summary>Logs the duration of a step, in milliseconds.</summary>
		internal static void LogParent(string step, double milliseconds)
		{
			if (_logger.IsDebugEnabled)
			{
				_logger.DebugFormat("{0}: {1:0.0} ms", step, milliseconds);
			}
		}
	}
}
