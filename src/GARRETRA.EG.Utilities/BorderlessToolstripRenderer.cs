using System;
using System.Windows.Forms;

namespace GARRETRA.EG.Utilities
{
	/// <summary>
	/// Renders a tool strip in the given colours without its border line.
	/// </summary>
	public class BorderlessToolstripRenderer : ToolStripProfessionalRenderer
	{
		/// <summary>
		/// Creates the renderer with the colour table.
		/// </summary>
		public BorderlessToolstripRenderer(ProfessionalColorTable colorTable)
			: base(colorTable)
		{
			RoundedEdges = false;
		}

		/// <summary>
		/// Draws no border around tool strips; drop-down menus keep theirs.
		/// </summary>
		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
			if (e.ToolStrip is ToolStripDropDown)
			{
				base.OnRenderToolStripBorder(e);
			}
		}
	}
}
