using System;

namespace GARRETRA.EG.SDS.Metadata
{
	/// <summary>
	/// The profile that stands for "no metadata server": it never connects, so no repository is used.
	/// </summary>
	public class NullProvider : Provider
	{
		/// <summary>The name the null profile is listed under.</summary>
		public const string NullProviderName = "Null Provider";

		/// <summary>Creates the null profile.</summary>
		public NullProvider()
			: base(NullProviderName, string.Empty, 0, string.Empty)
		{
		}

		/// <summary>Connects to nothing: the program works without a repository.</summary>
		public override void Connect()
		{
		}
	}
}
