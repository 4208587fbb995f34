using System;
using System.IO;

namespace GARRETRA.EG.Utilities
{
	/// <summary>
	/// The recovery copy of one project: where the project lives and where its copy is saved.
	/// </summary>
	public class EGProjectRecoveryInfo
	{
		internal EGProjectRecoveryInfo(string projectLocation, string projectName, string recoveryFilePath)
		{
			ProjectLocation = projectLocation;
			ProjectName = projectName;
			RecoveryFilePath = recoveryFilePath;
		}

		/// <summary>The project's descriptor (DNA); empty for a project never saved.</summary>
		public string ProjectLocation { get; internal set; }

		/// <summary>The project's name as shown to the user.</summary>
		public string ProjectName { get; internal set; }

		/// <summary>The file the recovery copy is saved to.</summary>
		public string RecoveryFilePath { get; private set; }

		/// <summary>When the last recovery copy was asked for.</summary>
		public DateTime LastSaved { get; internal set; }

		/// <summary>True when that copy was saved while the program was ending.</summary>
		public bool ApplicationExiting { get; internal set; }

		/// <summary>True when the recovery copy has been written.</summary>
		public bool Exists
		{
			get { return File.Exists(RecoveryFilePath); }
		}
	}
}
