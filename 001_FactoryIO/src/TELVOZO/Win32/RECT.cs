using static TELVOZO.Win32.Window;

namespace TELVOZO.Win32
{
	/// <summary>
	/// Simple class to store a RECT as integers. Contains also a few helper functions for RECT instances.
	/// </summary>
	public struct RECT
	{
		/// <summary>
		/// Left pos in screen coordinates
		/// </summary>
		public int Left;
		/// <summary>
		/// Top pos in screen coordinates
		/// </summary>
		public int Top;
		/// <summary>
		/// Right pos in screen coordinates. NOTE: This is exclusive, for a 0,0 window which has a rect of 0,0,0,0 this is 0 and not 1
		/// </summary>
		public int Right;
		/// <summary>
		/// Bottom pos in screen coordinates. NOTE: This is exclusive, for a 0,0 window which has a rect of 0,0,0,0 this is 0 and not 1
		/// </summary>
		public int Bottom;
		/// <summary>
		/// Keep the field order Left, Top, Right, Bottom, because GetWindowRect fills this struct
		/// in that sequence. Since Right and Bottom are exclusive, (10, 20, 110, 70) spans 100 by
		/// 50 pixels.
		/// </summary>
		public RECT(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
		public override string ToString()
		{
			return "(" + Left + ", " + Top + ", " + Right + ", " + Bottom + ")";
		}
	}
}
