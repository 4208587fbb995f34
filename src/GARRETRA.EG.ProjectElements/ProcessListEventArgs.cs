using System;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A list of runnable items to run in this order.
	/// </summary>
	public class ProcessListEventArgs : EventArgs
	{
		/// <summary>Creates the arguments.</summary>
		public ProcessListEventArgs(ProcessObject[] processList) : this(processList, true)
		{
		}

		/// <summary>Creates the arguments.</summary>
		public ProcessListEventArgs(ProcessObject[] processList, bool promptToReplace)
		{
			ProcessList = processList;
			PromptToReplace = promptToReplace;
		}

		/// <summary>The items to run, in order.</summary>
		public ProcessObject[] ProcessList { get; private set; }

		/// <summary>True when the user is asked before existing results are replaced.</summary>
		public bool PromptToReplace { get; private set; }
	}
}
