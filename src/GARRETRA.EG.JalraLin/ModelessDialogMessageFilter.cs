using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Resources;

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// A message loop filter for fixing the navigation on a modeless dialog.
	/// </summary>
	public class ModelessDialogMessageFilter : IMessageFilter
	{
		/// <summary>
		/// Virtual-key codes for the keys this filter hands to dialog navigation. Every other key
		/// passes through untouched.
		/// </summary>
		private int VK_TAB = 0x09;
		private int VK_LEFT = 0x25; 
		private int VK_UP = 0x26; 
		private int VK_RIGHT = 0x27; 
		private int VK_DOWN = 0x28; 
		private int VK_RETURN = 0x0D;
		private int VK_ESCAPE = 0x1b;
		private int WM_KEYDOWN = 0x100;

		private IntPtr m_hwndMain;
		// Win32 declarations
		[StructLayout(LayoutKind.Sequential)]
			struct POINTAPI 
		{
			public int x;
			public int y;
		}

		[StructLayout(LayoutKind.Sequential)]
			struct MSG 
		{
			public IntPtr hwnd;
			public uint message;
			public IntPtr wParam;
			public IntPtr lParam;
			public int time;
			public POINTAPI pt;
		}

		/// <summary>
		/// Shared scratch buffer for GetWindowText. Only the returned length is used, never the
		/// text.
		/// </summary>
		private static System.Text.StringBuilder _windowTextBuffer = new System.Text.StringBuilder(10);

		[DllImport("user32.dll")]
		private static extern bool IsDialogMessage(IntPtr hDlg, [In, Out, MarshalAs(UnmanagedType.Struct)] ref MSG lpMsg);

		[DllImport("user32.dll")]
		private static extern IntPtr GetParent(IntPtr hwnd);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int GetClassName(IntPtr hwnd, [In, MarshalAs(UnmanagedType.LPTStr)] string strClassName, int cout);

		[DllImport("user32.dll")]
		private static extern int GetWindowText(IntPtr hWnd, System.Text.StringBuilder lpString, int maxCount);

		public ModelessDialogMessageFilter(Form mainForm)
		{
			m_hwndMain = mainForm.Handle;
		}

		/// <summary>
		/// A window counts as a dialog only if it has the standard dialog class "#32770" and a
		/// non-empty caption. An untitled dialog is treated like any other child window.
		/// </summary>
		public bool IsDialog(IntPtr hwndDialog)
		{
			bool retValue = false;

			string strClassName = new string(' ', 7);
			// Reads at most 7 characters, which is enough for "#32770" plus its terminator.
			GetClassName(hwndDialog, strClassName, 7);
			if(String.Compare("#32770", strClassName, true) == 0)
			{
					int length = GetWindowText(hwndDialog, _windowTextBuffer, 10);
				if(length != 0)
					retValue = true;
			}

			return retValue;
		}

		#region IMessageFilter Members

		/// <summary>
		/// Returning true removes the message from the queue, so WinForms never dispatches it.
		/// </summary>
		public bool PreFilterMessage(ref Message m)
		{
			// This method replicates Shift+Tab handling
			// (which is not done by default in a modeless dialog)
			if(m.Msg == WM_KEYDOWN)
			{
				int keyPressed = m.WParam.ToInt32();

				// Ctrl-tab is WM_KEYDOWN with 0x09 and ctrl is down (negative)
				// Check for additional keydowns here as well VK_LEFT, VK_RIGHT, VK_DOWN, VK_UP, VK_RETURN, VK_ESCAPE
				if(VK_TAB == keyPressed || VK_LEFT == keyPressed || VK_UP == keyPressed || VK_RIGHT == keyPressed ||  VK_DOWN == keyPressed || VK_RETURN == keyPressed || VK_ESCAPE == keyPressed)
				{
					// Only hwnd, message and the parameters are copied. time and pt stay zero.
					MSG msgValue = new MSG();
					msgValue.hwnd = m.HWnd;
					msgValue.message = (uint) m.Msg;
					msgValue.lParam = m.LParam;
					msgValue.wParam = m.WParam;

					// Now, check if the active window is a child of the main form
					IntPtr hwndParent = m.HWnd;
					// Walks up the parent chain until it reaches the top (zero), the main form, or
					// a titled dialog.
					while(IntPtr.Zero != hwndParent && hwndParent != m_hwndMain && !IsDialog(hwndParent))
					{
						hwndParent = GetParent(hwndParent);
					}

					// Keys in the main form itself, or in windows outside any dialog, are left to
					// normal processing.
					if(IntPtr.Zero != hwndParent && hwndParent != m_hwndMain)
					{
						// Replicate the message to the Dialog
						// Let's see if the window handled this command
						if(IsDialogMessage(hwndParent, ref msgValue))
						{
							// Null out the message
							m.Msg = 0;
							m.LParam = new IntPtr(0);
							m.WParam = new IntPtr(0);

							// Filter it
							return true;
						}

					}
				}
			}

			return false;
		}

		#endregion
	}
}
