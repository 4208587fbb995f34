using System;
using System.Drawing;
using System.Windows.Forms;

namespace GARRETRA.EG.Utilities
{
	/// <summary>
	/// The program's tool strip colours: flat strips in the window's control colour.
	/// </summary>
	public class EGMenuColorTable : ProfessionalColorTable
	{
		/// <summary>Start of the strip background.</summary>
		public override Color ToolStripGradientBegin
		{
			get { return SystemColors.Control; }
		}

		/// <summary>Middle of the strip background.</summary>
		public override Color ToolStripGradientMiddle
		{
			get { return SystemColors.Control; }
		}

		/// <summary>End of the strip background.</summary>
		public override Color ToolStripGradientEnd
		{
			get { return SystemColors.Control; }
		}

		/// <summary>Border of the strip.</summary>
		public override Color ToolStripBorder
		{
			get { return SystemColors.ControlDark; }
		}
	}
}
