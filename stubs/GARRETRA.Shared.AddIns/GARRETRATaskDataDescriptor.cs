// Stand-in for the maker's GARRETRA.Shared.AddIns library: the data descriptor of a server data set.
using System;

namespace GARRETRA.Shared.AddIns
{
	/// <summary>
	/// A data descriptor for a data set given by server, library and member.
	/// </summary>
	public class GARRETRATaskDataDescriptor : ISASTaskDataDescriptor
	{
		private GARRETRATaskDataDescriptor(string server, string library, string member, string label)
		{
			Server = server ?? string.Empty;
			Library = (library ?? string.Empty).ToUpperInvariant();
			Member = (member ?? string.Empty).ToUpperInvariant();
			Label = string.IsNullOrEmpty(label) ? Member : label;
		}

		/// <summary>Makes the descriptor of member <paramref name="member"/> of library <paramref name="library"/> on server <paramref name="server"/>.</summary>
		public static ISASTaskDataDescriptor CreateLibraryNameDataDescriptor(string server, string library, string member, string label)
		{
			return new GARRETRATaskDataDescriptor(server, library, member, label);
		}

		/// <summary>The server's name.</summary>
		public string Server { get; private set; }

		/// <summary>The library (libref, upper case).</summary>
		public string Library { get; private set; }

		/// <summary>The member (upper case).</summary>
		public string Member { get; private set; }

		/// <summary>The label (the member when none was given).</summary>
		public string Label { get; private set; }
	}
}
