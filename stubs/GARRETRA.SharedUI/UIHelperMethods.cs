// Stand-in for the maker's GARRETRA.SharedUI library: UIHelperMethods, window placement helpers.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GARRETRA.SharedUI
{
	/// <summary>
	/// Window placement helpers.
	/// </summary>
	public static class UIHelperMethods
	{
		/// <summary>
		/// Keeps a restored window on a screen: one that lies on no screen is moved onto the primary screen,
		/// and one larger than that screen's working area is shrunk to it.
		/// </summary>
		public static void VerifyScreenBounds(Form form)
		{
			Rectangle bounds = form.Bounds;
			foreach (Screen screen in Screen.AllScreens)
			{
				if (screen.WorkingArea.IntersectsWith(bounds))
				{
					return;
				}
			}
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			int width = Math.Min(bounds.Width, area.Width);
			int height = Math.Min(bounds.Height, area.Height);
			form.Bounds = new Rectangle(area.Left + (area.Width - width) / 2, area.Top + (area.Height - height) / 2, width, height);
		}
	}
}
