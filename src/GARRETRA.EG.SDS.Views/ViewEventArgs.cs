using System;
using System.Windows.Forms;
using GARRETRA.EG.SDS.Model;

namespace GARRETRA.EG.SDS.Views
{
	/// <summary>
	/// An item opened, a context menu about to open (its items may be added to), or an error of an SDS view.
	/// </summary>
	public class ViewEventArgs : EventArgs
	{
		/// <summary>Creates the arguments.</summary>
		public ViewEventArgs(Base sdsObject, ContextMenuStrip contextMenuStrip, Exception exception)
		{
			SDSObject = sdsObject;
			ContextMenuStrip = contextMenuStrip;
			Exception = exception;
		}

		/// <summary>The model object concerned.</summary>
		public Base SDSObject { get; private set; }

		/// <summary>The context menu about to open.</summary>
		public ContextMenuStrip ContextMenuStrip { get; private set; }

		/// <summary>The error that occurred.</summary>
		public Exception Exception { get; private set; }
	}
}
