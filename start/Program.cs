using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: the host's part. It hands the engine stand-in the main scene as the code that builds it, begins as the
/// program did with the splash object (LoadFactory, which handles `close:` and loads "SandBox"), opens the console,
/// types each stdin line into it followed by Return, prints the console's text as the screen shows it, and runs the
/// frame loop until the program quits; the end of stdin asks it to quit, a second after the last line.
/// </summary>
public static class Program
{
    const float FrameSeconds = 1f / 60f;
    // Frames run after the last line before the end of stdin quits, so that its output reaches the console.
    const int SettleFrames = 60;

    public static int Main(string[] args)
    {
        EngineScenes.Register("SandBox", SandBox.Build);
        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = System.Console.In.ReadLine()) != null)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true };

        var printer = new ScreenPrinter();
        EngineScreen.TextShown += printer.Show;

        var splash = new GameObject("Splash");
        splash.SetActive(false);
        LoadFactory loadFactory = splash.AddComponent<LoadFactory>();
        loadFactory.appInfo = SandBox.AppInfo;
        loadFactory.logo = new Texture2D(1, 1);
        splash.SetActive(true);

        Console console = null;
        int framesSinceLine = 0;
        var clock = Stopwatch.StartNew();
        while (!Application.HasQuit)
        {
            if (console == null)
            {
                console = UnityEngine.Object.FindObjectOfType<Console>();
                if (console != null)
                {
                    console.Show();
                    reader.Start();
                }
            }
            else if (console.FocusInput == false && lines.TryTake(out string line))
            {
                EngineInput.TypeText(line);
                EngineInput.TapKey(KeyCode.Return);
                framesSinceLine = 0;
            }
            else if (lines.IsCompleted && ++framesSinceLine > SettleFrames)
            {
                Application.Quit();
            }

            double start = clock.Elapsed.TotalSeconds;
            EngineLoop.Frame(FrameSeconds);
            int wait = (int)((FrameSeconds - (clock.Elapsed.TotalSeconds - start)) * 1000);
            if (wait > 0)
                Thread.Sleep(wait);
        }
        return 0;
    }

    /// <summary>
    /// Prints the new lines of the console's output area each time the screen shows it.
    /// </summary>
    sealed class ScreenPrinter
    {
        // The process's own standard output: the program redirects System.Console.Out into its console.
        readonly System.IO.TextWriter _stdout = new System.IO.StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true };
        string[] _shown = Array.Empty<string>();

        public void Show(string controlName, string text)
        {
            if (controlName != "console_output")
                return;

            string[] now = text.Split('\n', StringSplitOptions.None);
            if (now.Length > 0 && now[now.Length - 1].Length == 0)
                Array.Resize(ref now, now.Length - 1);

            int overlap = Math.Min(_shown.Length, now.Length);
            while (overlap > 0 && !Matches(_shown, now, overlap))
                overlap--;
            for (int i = overlap; i < now.Length; i++)
                _stdout.WriteLine(now[i].TrimEnd('\r'));
            _shown = now;
        }

        static bool Matches(string[] shown, string[] now, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (shown[shown.Length - count + i] != now[i])
                    return false;
            }
            return true;
        }
    }
}
