using System;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// Names a broker property that changed and its new value as text.
	/// </summary>
	public class PropertyEventArgs : EventArgs
	{
		/// <summary>Creates the arguments.</summary>
		public PropertyEventArgs(string name, string value)
		{
			Name = name;
			Value = value;
		}

		/// <summary>The property's name.</summary>
		public string Name { get; private set; }

		/// <summary>The new value as text.</summary>
		public string Value { get; private set; }
	}
}
