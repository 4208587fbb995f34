// Stand-in for the maker's GARRETRA.Shared library: UtilityFunctions, helpers for the analytics system's names and messages.
using System;
using System.Text;

namespace GARRETRA.Shared
{
	/// <summary>
	/// Helpers for the analytics system's names (data sets, librefs) and error messages.
	/// </summary>
	public static class UtilityFunctions
	{
		/// <summary>
		/// The server's own error text inside an exception message: the lines that start with "ERROR:"
		/// (without that prefix), or the whole message when there are none.
		/// </summary>
		public static string ExtractGARRETRAMessage(string message)
		{
			if (string.IsNullOrEmpty(message))
			{
				return string.Empty;
			}
			StringBuilder sb = new StringBuilder();
			foreach (string line in message.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string text = line.Trim();
				if (text.StartsWith("ERROR:", StringComparison.OrdinalIgnoreCase))
				{
					sb.AppendLine(text.Substring(6).Trim());
				}
			}
			return sb.Length > 0 ? sb.ToString().TrimEnd() : message;
		}

		/// <summary>
		/// True when <paramref name="name"/> is a valid name: 1 to <paramref name="maxLength"/> characters,
		/// letters, digits and underscores, not starting with a digit.
		/// </summary>
		public static bool IsValidGARRETRAName(string name, int maxLength)
		{
			if (string.IsNullOrEmpty(name) || name.Length > maxLength || char.IsDigit(name[0]))
			{
				return false;
			}
			foreach (char c in name)
			{
				if (!IsNameChar(c))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// A valid name made from <paramref name="name"/>: other characters become underscores, a leading digit
		/// gets an underscore before it, and the result is cut to <paramref name="maxLength"/> characters.
		/// </summary>
		public static string GetValidGARRETRAName(string name, int maxLength)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in name ?? string.Empty)
			{
				sb.Append(IsNameChar(c) ? c : '_');
			}
			if (sb.Length == 0 || char.IsDigit(sb[0]))
			{
				sb.Insert(0, '_');
			}
			return sb.Length > maxLength ? sb.ToString(0, maxLength) : sb.ToString();
		}

		private static bool IsNameChar(char c)
		{
			return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '_';
		}
	}
}
