// Stand-in for the TELVOZO Win32 drag-and-drop hook and the window-enumeration callback type: there is no
// desktop here to drop files from, so installing the hook hooks nothing and OnDroppedFiles is never raised.
using System;
using UnityEngine;

namespace TELVOZO.Win32
{
    public delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);

    public delegate void DroppedFilesEvent(string[] aFiles, Vector2Int aPos);

    public static class UnityDragAndDropHook
    {
        public static event DroppedFilesEvent OnDroppedFiles;

        public static void InstallHook()
        {
        }

        public static void UninstallHook()
        {
        }
    }
}
