using System;

namespace GARRETRA.EG.Utilities
{
	/// <summary>
	/// Program menu commands of the view that has the focus (a program editor).
	/// </summary>
	public interface ICodeCommands
	{
		/// <summary>True when the view's program can be run.</summary>
		bool CanRun { get; }

		/// <summary>True when there is a selection to run.</summary>
		bool CanRunSelection { get; }

		/// <summary>The selected code, to run on its own.</summary>
		string RunSelection { get; }

		/// <summary>True when a macro recording can start.</summary>
		bool CanRecordNewMacro { get; }

		/// <summary>True while a macro is being recorded.</summary>
		bool CanStopRecordingMacro { get; }

		/// <summary>How the editor is split.</summary>
		CodeCommandSplitStyle SplitStyle { get; set; }

		/// <summary>Starts recording a macro.</summary>
		void RecordNewMacro();

		/// <summary>Stops recording the macro.</summary>
		void StopRecordingMacro();

		/// <summary>Plays back a macro.</summary>
		void RunMacro();

		/// <summary>Shows the recorded macros.</summary>
		void ShowMacros();

		/// <summary>Adds an abbreviation.</summary>
		void AddAbbreviation();

		/// <summary>Shows the keyboard bindings.</summary>
		void ShowKeyboardBindings();

		/// <summary>Expands all folded sections.</summary>
		void ExpandAll();

		/// <summary>Folds all sections.</summary>
		void CollapseAll();
	}
}
