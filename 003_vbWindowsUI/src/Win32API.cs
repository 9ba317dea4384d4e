using System;
using System.Runtime.InteropServices;

namespace vbWindowsUI
{
	/// <summary>
	/// The user32 calls and structures the flat controls use to repaint their window border.
	/// </summary>
	internal class Win32API
	{
		internal class WindowsMessages
		{
			public const int WM_PAINT = 0x000F;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

		[DllImport("user32.dll")]
		public static extern IntPtr GetWindowDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
	}
}
