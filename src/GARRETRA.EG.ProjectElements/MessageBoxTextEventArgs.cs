using System;
using System.Windows.Forms;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A message for the user, with the icon to show beside it.
	/// </summary>
	public class MessageBoxTextEventArgs : EventArgs
	{
		/// <summary>Creates the arguments.</summary>
		public MessageBoxTextEventArgs(string text, MessageBoxIcon icon)
		{
			Text = text;
			Icon = icon;
		}

		/// <summary>The message text.</summary>
		public string Text { get; private set; }

		/// <summary>The icon shown with the message.</summary>
		public MessageBoxIcon Icon { get; private set; }
	}
}
