using System;
using System.Drawing;

namespace GARRETRA.EG.Controls.Parameters
{
	/// <summary>
	/// One source offered for loading a prompt's values: its menu text, its icon and which source it is.
	/// </summary>
	public class GetValuesOption
	{
		/// <summary>
		/// Creates an option.
		/// </summary>
		public GetValuesOption(string text, Icon icon, LoadValueOptionType optionType)
		{
			this.Text = text;
			this.Icon = icon;
			this.OptionType = optionType;
		}

		/// <summary>
		/// The menu text.
		/// </summary>
		public string Text { get; private set; }

		/// <summary>
		/// The menu icon (may be null).
		/// </summary>
		public Icon Icon { get; private set; }

		/// <summary>
		/// The source the option loads from.
		/// </summary>
		public LoadValueOptionType OptionType { get; private set; }
	}
}
