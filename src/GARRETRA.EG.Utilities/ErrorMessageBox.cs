using System;
using System.Text;
using System.Windows.Forms;
using log4net;

namespace GARRETRA.EG.Utilities
{
	/// <summary>
	/// Reports an error to the user: creating it logs the exception and shows its message,
	/// followed by the messages of the exceptions that caused it.
	/// </summary>
	public class ErrorMessageBox
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(ErrorMessageBox));

		/// <summary>
		/// Logs the exception and shows it in an error box.
		/// </summary>
		/// <param name="caption">the box's title</param>
		/// <param name="owner">the window in front of which the box is shown (may be null)</param>
		/// <param name="ex">the error</param>
		public ErrorMessageBox(string caption, IWin32Window owner, Exception ex)
		{
			if (ex == null)
			{
				throw new ArgumentNullException("ex");
			}
			_logger.Error(caption, ex);
			EGMessageBox.Show(owner, MessageOf(ex), caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// The message of the exception and, one a line, those of its inner exceptions
		/// (each only once).
		/// </summary>
		internal static string MessageOf(Exception ex)
		{
			StringBuilder text = new StringBuilder(ex.Message);
			for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
			{
				if (text.ToString().IndexOf(inner.Message, StringComparison.Ordinal) < 0)
				{
					text.AppendLine().Append(inner.Message);
				}
			}
			return text.ToString();
		}
	}
}
