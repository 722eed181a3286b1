using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TELVOZO.Win32
{
	/// <summary>
	/// Wrapper around native win32 window handling api. 
	/// The main functions are for getting and setting window pos, scale and visibility.
	/// There are also functions for converting window position to screen position and vice versa
	/// </summary>
	public static class Window
	{
		[DllImport("user32.dll", EntryPoint = "EnumThreadWindows")]
		public static extern bool EnumThreadWindows(uint dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);

		/// <summary>
		/// SetLastError lets the caller read the failure code through Marshal.GetLastWin32Error
		/// when this returns false.
		/// </summary>
		[DllImportAttribute("user32.dll", EntryPoint = "GetWindowRect", SetLastError = true)]
		public static extern bool GetWindowRect(IntPtr hwnd, out RECT lpRect);
		[DllImportAttribute("user32.dll", EntryPoint = "IsWindowVisible")]
		public static extern bool IsWindowVisible(IntPtr hWnd);

		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);
		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		static extern int GetWindowTextLength(IntPtr hWnd);
		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

		/// <summary>
		/// Class names longer than 255 characters come back truncated. A failed call returns 0,
		/// which gives an empty string.
		/// </summary>
		public static string GetClassName(IntPtr hWnd)
		{
			StringBuilder sb = new StringBuilder(256);
			int classLength = GetClassName(hWnd, sb, 256);
			return sb.ToString(0, classLength);
		}

		public static string GetWindowText(IntPtr hWnd)
		{
			// The extra room covers the terminating null, because GetWindowText copies at most
			// nMaxCount - 1 characters; a 5-character title gets a buffer of 7.
			int capacity = GetWindowTextLength(hWnd) + 2;
			StringBuilder sb = new StringBuilder(capacity);
			int length = GetWindowText(hWnd, sb, capacity);
			return sb.ToString(0, length);
		}
	}
}
