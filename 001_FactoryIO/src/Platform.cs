using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// The operating system's name and the folders where the program keeps its files: the Windows known folders, or
/// their XDG counterparts on other systems.
/// </summary>
public static class Platform
{
    private static bool IsWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

    public static string OSName => RuntimeInformation.OSDescription;

    public static class Folders
    {
        public static string MyDocs => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify);

        /// <summary>
        /// Machine-wide data on Windows; the user's configuration folder elsewhere, where a program run by a user can't
        /// write the machine's folders.
        /// </summary>
        public static string ProgramData => Environment.GetFolderPath(IsWindows ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);

        public static string LocalAppData => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);

        public static string LocalAppDataLow => IsWindows ? LocalAppData + "Low" : LocalAppData;
    }
}
