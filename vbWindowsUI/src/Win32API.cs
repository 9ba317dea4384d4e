using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace vbWindowsUI
{
	/// <summary>
	/// The window calls and structures the flat controls use to repaint their window border,
	/// served through Windows Forms and System.Drawing rather than user32, which Mono lacks.
	/// </summary>
	internal class Win32API
	{
		internal class WindowsMessages
		{
			public const int WM_PAINT = 0x000F;
		}

		public struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		// The Graphics behind each device context handed out, until ReleaseDC.
		private static Dictionary<IntPtr, Graphics> deviceContexts = new Dictionary<IntPtr, Graphics>();

		/// <summary>
		/// The window's rectangle in screen coordinates. Under Mono a control's handle names the
		/// window inside the border that Windows Forms draws, so this is the client rectangle.
		/// </summary>
		public static bool GetWindowRect(IntPtr hWnd, ref RECT lpRect)
		{
			Control control = Control.FromHandle(hWnd);
			if (control == null)
			{
				return false;
			}
			Rectangle bounds = control.RectangleToScreen(control.ClientRectangle);
			lpRect.Left = bounds.Left;
			lpRect.Top = bounds.Top;
			lpRect.Right = bounds.Right;
			lpRect.Bottom = bounds.Bottom;
			return true;
		}

		/// <summary>
		/// A device context over the control's window, to be released with ReleaseDC.
		/// </summary>
		public static IntPtr GetWindowDC(IntPtr hWnd)
		{
			Graphics g = Graphics.FromHwnd(hWnd);
			IntPtr hdc = g.GetHdc();
			deviceContexts[hdc] = g;
			return hdc;
		}

		public static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
		{
			Graphics g;
			if (!deviceContexts.TryGetValue(hDC, out g))
			{
				return 0;
			}
			deviceContexts.Remove(hDC);
			g.ReleaseHdc(hDC);
			g.Dispose();
			return 1;
		}
	}
}
