/*
 * Reads and changes a top-level window's maximized state and position through user32, so it works
 * only on Windows. The constructor looks the window up once by exact title and keeps the handle.
 * Each property access reads a fresh WINDOWPLACEMENT, and setters change one part and write it
 * back, so nothing else is cached.
 */
using System;
using System.Runtime.InteropServices;

//Windows only
public class WindowUtil {
    /// <summary>
    /// Win32 show-command values kept in WINDOWPLACEMENT.showCmd.
    /// </summary>
    private const int SW_SHOWNORMAL = 1;
    private const int SW_SHOWMAXIMIZED = 3;

    [Serializable]
    private struct POINT 
    {
        public int X;
        public int Y;
    }

    [Serializable]
    private struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// Field order and int sizes mirror the native struct, which is marshaled field by field, so
    /// reordering fields breaks the calls.
    /// </summary>
    [Serializable]
    private struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }

    /// <summary>
    /// FindWindow, with the class-name argument passed as a zero pointer so only the title is
    /// matched.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
    private static extern IntPtr FindWindowByCaption(IntPtr ZeroOnly, string lpWindowName);

    [DllImport("user32.dll")]
    private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

    [DllImport("user32.dll")]
    static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

    private IntPtr _window = IntPtr.Zero;

    public bool IsMaximized { get => GetIsWindowMaximized(); set => SetIsWindowMaximized(value); }
    public (int x, int y) Position { get => GetWindowPosition(); set => SetWindowPosition(value); }
    
    public WindowUtil(string windowName)
    {
        Init(windowName);
    }

    void Init(string windowName)
    {
        _window = FindWindowByCaption(IntPtr.Zero, windowName);
    }

    private bool GetIsWindowMaximized()
    {
        GetWindowPlacement(_window, out WINDOWPLACEMENT placement);
        return placement.showCmd == SW_SHOWMAXIMIZED;
    }

    private void SetIsWindowMaximized(bool isMaximized)
    {
        GetWindowPlacement(_window, out WINDOWPLACEMENT placement);
        placement.showCmd = isMaximized ? SW_SHOWMAXIMIZED : SW_SHOWNORMAL;
        SetWindowPlacement(_window, ref placement);
    }

    private (int x, int y) GetWindowPosition()
    {
        GetWindowPlacement(_window, out WINDOWPLACEMENT placement);
        // normalPosition is the restored rectangle, so this gives that position even while
        // maximized.
        return (placement.normalPosition.Left, placement.normalPosition.Top);
    }

    private void SetWindowPosition((int x, int y) value)
    {
        GetWindowPlacement(_window, out WINDOWPLACEMENT placement);
        // Size is kept and only the origin moves: Left 100, Right 900 moved to x 50 ends at Right
        // 850.
        int width = placement.normalPosition.Right - placement.normalPosition.Left;
        int height = placement.normalPosition.Bottom - placement.normalPosition.Top;

        placement.normalPosition = new()
        {
            Left = value.x,
            Top = value.y,
            Right = value.x + width,
            Bottom = value.y + height
        };

        SetWindowPlacement(_window, ref placement);
    }
}
