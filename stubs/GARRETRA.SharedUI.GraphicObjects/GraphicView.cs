// Stand-in for the maker's GARRETRA.SharedUI library: GraphicView, a double-buffered drawing surface with a zoom factor.
using System;
using System.Windows.Forms;

namespace GARRETRA.SharedUI.GraphicObjects
{
	/// <summary>
	/// A scrollable, double-buffered drawing surface; derived views draw their graphics scaled by <see cref="Zoom"/>.
	/// </summary>
	public class GraphicView : ScrollableControl
	{
		private double m_Zoom = 1.0;

		/// <summary>Creates the surface at 100%.</summary>
		public GraphicView()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
		}

		/// <summary>The zoom factor (1.0 = 100%, above 0); changing it repaints the view.</summary>
		public double Zoom
		{
			get { return m_Zoom; }
			set
			{
				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException("value", "The zoom factor must be above 0.");
				}
				m_Zoom = value;
				Invalidate();
			}
		}
	}
}
