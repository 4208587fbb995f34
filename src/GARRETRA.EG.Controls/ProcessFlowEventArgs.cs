using System;
using GARRETRA.EG.ProjectElements;

namespace GARRETRA.EG.Controls
{
	/// <summary>
	/// Describes a request of the process flow view to its host: what to do, on which element,
	/// with the extra text some requests carry (a dropped file path or task XML).
	/// </summary>
	public class ProcessFlowEventArgs : EventArgs
	{
		/// <summary>
		/// Creates the arguments of one process flow request.
		/// </summary>
		public ProcessFlowEventArgs(ProcessFlowEventType eventType, Element element, string info)
		{
			this.EventType = eventType;
			this.Element = element;
			this.Info = info;
		}

		/// <summary>
		/// What the host is asked to do.
		/// </summary>
		public ProcessFlowEventType EventType { get; private set; }

		/// <summary>
		/// The element the request is about (may be null).
		/// </summary>
		public Element Element { get; private set; }

		/// <summary>
		/// Extra text: the path of a dropped file or the XML of a dropped task.
		/// </summary>
		public string Info { get; private set; }

		/// <summary>
		/// The host's answer to a question (e.g. CanRunSelectedCode).
		/// </summary>
		public bool Result { get; set; }
	}
}
