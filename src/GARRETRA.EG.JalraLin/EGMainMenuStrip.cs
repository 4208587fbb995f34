using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;


namespace GARRETRA.EG.JalraLin
{
    /// <summary>
    /// Custom MenuStrip that paints a vertical gradient background derived from the system colors.
    /// </summary>
    internal class EGMainMenuStrip : MenuStrip
    {

		#region Paint Methods


         protected override void OnPaintBackground(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            // paint the background gradient.
            Color lightStart = SystemColors.ControlLightLight;
            Color lightEnd   = SystemColors.ControlLight;
            Color darkStart  = SystemColors.Control;
            Color darkEnd    = SystemColors.ControlDark;

            // Weighted two thirds toward ControlLightLight with integer division, e.g. R 255 and
            // 227 give (510 + 227) / 3 = 245.
            Color start = Color.FromArgb(255, (2 * lightStart.R + lightEnd.R) / 3, (2 * lightStart.G + lightEnd.G) / 3, (2 * lightStart.B + lightEnd.B) / 3);
            // Weighted three quarters toward ControlDark, e.g. R 240 and 160 give (240 + 480) / 4
            // = 180.
            Color end   = Color.FromArgb(255, (darkStart.R + 3* darkEnd.R) / 4, (darkStart.G + 3 * darkEnd.G) / 4, (darkStart.B + 3 * darkEnd.B) / 4);


            using (LinearGradientBrush brush = new LinearGradientBrush(this.ClientRectangle, start, end, LinearGradientMode.Vertical))
            {
                //color blending through the control color in the middle
                ColorBlend cblend = new ColorBlend();
                cblend.Colors = new Color[] { start, SystemColors.Control, end};
                // GDI+ requires the first position to be 0 and the last to be 1.
                cblend.Positions = new float[]{0, 0.5f, 1f};
                brush.InterpolationColors = cblend;
               
                // fill with the gradient. 
                g.FillRectangle(brush, this.ClientRectangle);
			
			}
        }


        #endregion

    }

}
