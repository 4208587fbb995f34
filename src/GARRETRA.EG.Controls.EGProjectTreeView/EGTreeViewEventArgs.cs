using System;
using GARRETRA.EG.ProjectElements;
using GARRETRA.Shared;

namespace GARRETRA.EG.Controls.EGProjectTreeView
{
	/// <summary>
	/// Handles a request of the project tree; the arguments go by reference so that the host can answer.
	/// </summary>
	public delegate void EGTreeViewEventHandler(object sender, ref EGTreeViewEventArgs args);

	/// <summary>
	/// Describes a request of the project tree to its host.
	/// </summary>
	public struct EGTreeViewEventArgs
	{
		/// <summary>
		/// Creates the arguments of one tree request.
		/// </summary>
		public EGTreeViewEventArgs(TreeViewEventType eventType, Element element)
		{
			this.EventType = eventType;
			this.Element = element;
			this.Decoder = null;
			this.Info = null;
			this.CanRunSelectedCode = false;
		}

		/// <summary>
		/// What the host is asked to do.
		/// </summary>
		public TreeViewEventType EventType;

		/// <summary>
		/// The element the request is about (may be null).
		/// </summary>
		public Element Element;

		/// <summary>
		/// The item to open or add (dropped files and projects).
		/// </summary>
		public DNADecoder Decoder;

		/// <summary>
		/// Extra text: the XML of a dropped task.
		/// </summary>
		public string Info;

		/// <summary>
		/// The host's answer to CanRunSelectedCode.
		/// </summary>
		public bool CanRunSelectedCode;
	}
}
