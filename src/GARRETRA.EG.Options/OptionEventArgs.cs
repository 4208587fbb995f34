using System;

namespace GARRETRA.EG.Options
{
	/// <summary>
	/// Says which option changed.
	/// </summary>
	public class OptionEventArgs : EventArgs
	{
		private readonly OptionEventType m_EventType;

		/// <summary>
		/// Creates the arguments of a change of the given kind.
		/// </summary>
		public OptionEventArgs(OptionEventType eventType)
		{
			m_EventType = eventType;
		}

		/// <summary>
		/// The option that changed.
		/// </summary>
		public OptionEventType EventType
		{
			get { return m_EventType; }
		}
	}
}
