// Stand-in for the maker's GARRETRA.Shared library: SendToEMail, sending files through the mail (MAPI) interface.
using System;
using System.Collections.Specialized;

namespace GARRETRA.Shared
{
	/// <summary>
	/// Sends files by mail through MAPI. This installation has no MAPI interface, so sending fails with <see cref="MapiException"/>.
	/// </summary>
	public static class SendToEMail
	{
		/// <summary>
		/// Opens a mail message with the attachments (or sends it when <paramref name="showDialog"/> is false).
		/// </summary>
		/// <exception cref="MapiException">No mail interface is available.</exception>
		public static void Send(StringCollection attachments, string attachmentDisplayName, string subject, string body,
			StringCollection to, StringCollection cc, StringCollection bcc, string senderName, string senderAddress, bool showDialog)
		{
			if (attachments == null)
			{
				throw new ArgumentNullException("attachments");
			}
			throw new MapiException(SharedEnvironment.IsMailAvailable
				? "This program cannot reach the mail client through MAPI."
				: "No mail client (MAPI) is installed on this machine.");
		}
	}
}
