// Stand-in for the game engine's Screen, Resolution, Display, QualitySettings, SystemInfo and ScreenCapture. There
// is no window or graphics device: the screen is a 1920x1080 surface whose size SetResolution changes, the quality
// settings keep their values, SystemInfo reports this machine with a null graphics device, and a screen capture
// is a blank image of the screen's size.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        internal const int DefaultWidth = 1920, DefaultHeight = 1080;

        public static int width { get; private set; } = DefaultWidth;
        public static int height { get; private set; } = DefaultHeight;
        public static bool fullScreen { get; set; } = true;
        /// <summary>The display's modes: here only the one the screen has.</summary>
        public static Resolution[] resolutions => new[] { new Resolution { width = Display.main.systemWidth, height = Display.main.systemHeight } };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = Math.Max(1, width);
            Screen.height = Math.Max(1, height);
            fullScreen = fullscreen;
        }

        internal static void Reset()
        {
            width = DefaultWidth;
            height = DefaultHeight;
            fullScreen = true;
        }
    }

    public class Display
    {
        public static Display main { get; } = new Display();

        public int systemWidth => Screen.DefaultWidth;
        public int systemHeight => Screen.DefaultHeight;
    }

    public enum ShadowQuality { Disable, HardOnly, All }

    public static class QualitySettings
    {
        static int _level = 2;

        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High" };
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;

        public static int GetQualityLevel() => _level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            _level = Mathf.Clamp(index, 0, names.Length - 1);
            shadows = _level == 0 ? ShadowQuality.Disable : _level == 1 ? ShadowQuality.HardOnly : ShadowQuality.All;
        }
    }

    public static class SystemInfo
    {
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "";
        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 0;
        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string operatingSystem => RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : "");

        public static string processorType
        {
            get
            {
                try
                {
                    if (File.Exists("/proc/cpuinfo"))
                        foreach (string line in File.ReadLines("/proc/cpuinfo"))
                            if (line.StartsWith("model name")) return line.Substring(line.IndexOf(':') + 1).Trim();
                }
                catch (IOException) { }
                return Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? RuntimeInformation.ProcessArchitecture.ToString();
            }
        }
    }

    public static class ScreenCapture
    {
        /// <summary>Nothing is drawn here, so the picture is a black image of the screen's size times superSize.</summary>
        public static void CaptureScreenshot(string filename, int superSize)
        {
            int scale = Math.Max(1, superSize);
            var texture = new Texture2D(Screen.width * scale, Screen.height * scale, TextureFormat.RGB24, false);
            texture.SetPixels(new Color[texture.width * texture.height]);
            File.WriteAllBytes(filename, texture.EncodeToPNG());
        }
    }
}
