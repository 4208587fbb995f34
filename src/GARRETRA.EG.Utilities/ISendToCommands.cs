using System;

namespace GARRETRA.EG.Utilities
{
	/// <summary>
	/// Send-to commands of the view that has the focus.
	/// </summary>
	public interface ISendToCommands
	{
		/// <summary>Sends the view's content to Word.</summary>
		void SendToWord();

		/// <summary>Sends the view's content to Excel.</summary>
		void SendToExcel();

		/// <summary>Sends the view's content to PowerPoint.</summary>
		void SendToPowerPoint();

		/// <summary>Opens the view's content in the system's viewer.</summary>
		void SendToSystemViewer();

		/// <summary>Sends the view's content by e-mail.</summary>
		void SendToMailRecipient();
	}
}
