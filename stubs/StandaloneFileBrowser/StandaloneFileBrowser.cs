// Stand-in for the StandaloneFileBrowser native dialogs: there is no desktop to show a dialog on, so the user's pick
// is handed in beforehand (PickNext, as a test or a try plays the user); with none handed, a dialog answers as
// cancelled (no path chosen).
using System;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        static string s_next;

        /// <summary>The folder that the user picks in the next dialog.</summary>
        public static void PickNext(string folder) => s_next = folder;

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            string picked = s_next;
            s_next = null;
            return picked == null ? Array.Empty<string>() : new[] { picked };
        }
    }
}
