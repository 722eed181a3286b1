// Stand-in for the StandaloneFileBrowser native dialogs: there is no desktop to show a dialog on, so every
// dialog answers as cancelled (no path chosen).
using System;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        public static string[] OpenFolderPanel(string title, string directory, bool multiselect) => Array.Empty<string>();
    }
}
