using static TELVOZO.Win32.Window;

namespace TELVOZO.Win32
{
	/// <summary>
	/// Simple class to store a 2d position as integers
	/// </summary>
	public struct POINT
	{
		/// <summary>
		/// Sequential field order x, y matches the Win32 POINT layout.
		/// </summary>
		public int x;
		public int y;
		public POINT(int aX, int aY)
		{
			x = aX; y = aY;
		}
		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}
	}
}
