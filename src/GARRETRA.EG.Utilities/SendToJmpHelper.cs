using System;
using GARRETRA.EG.ProjectElements;
using GARRETRA.Shared;

namespace GARRETRA.EG.Utilities
{
	/// <summary>
	/// Opens project data in the JMP statistics program.
	/// </summary>
	public static class SendToJmpHelper
	{
		/// <summary>
		/// Opens the data element in JMP.
		/// </summary>
		/// <exception cref="ElementException">The element is no data, or JMP is not installed on this computer.</exception>
		public static void OpenDataInJmp(Element element)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			if (!(element is ICanBeInputData))
			{
				throw new ElementException(ElementExceptionType.Missing, string.Format("{0} is not data; only data can be opened in JMP.", element.Label), element);
			}
			if (!JmpInstallation.IsJmpAvailable())
			{
				throw new ElementException(ElementExceptionType.Missing, "JMP is not installed on this computer.", element);
			}
			// JMP registers itself as the program of the data files it reads.
			element.SendToSystemViewer();
		}
	}
}
