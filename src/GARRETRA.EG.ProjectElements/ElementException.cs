using System;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// An element operation failed.
	/// </summary>
	[Serializable]
	public class ElementException : Exception
	{
		/// <summary>Creates the exception.</summary>
		public ElementException(ElementExceptionType type, string message) : this(type, message, null, null)
		{
		}

		/// <summary>Creates the exception about an element.</summary>
		public ElementException(ElementExceptionType type, string message, Element element) : this(type, message, element, null)
		{
		}

		/// <summary>Creates the exception with its cause.</summary>
		public ElementException(ElementExceptionType type, string message, Element element, Exception inner) : base(message, inner)
		{
			Type = type;
			EGElement = element;
		}

		/// <summary>Why the operation failed.</summary>
		public ElementExceptionType Type { get; private set; }

		/// <summary>The element concerned (e.g. the one already in the project).</summary>
		public Element EGElement { get; private set; }
	}
}
