using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads the program's main scene the way the start does (SandBox, built by the start, loaded by the engine
/// stand-in's scene loader) in a fresh engine, with a home folder and a memory-map file of its own.
/// </summary>
public static class TestScene
{
    public static string Home { get; private set; }

    /// <param name="home">A home folder to use again (a second start of the program); a new one by default.</param>
    /// <param name="prepareHome">Runs with the home folder before the scene loads, to put files there.</param>
    public static GameObject Load(string home = null, Action<string> prepareHome = null)
    {
        EngineLoop.Reset();
        Home = home ?? Path.Combine(Path.GetTempPath(), "sim-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Home);
        Environment.SetEnvironmentVariable("HOME", Home);
        EngineIO.MemoryMap.InstancePath = Path.Combine(Home, "EngineIO.MemoryMap");
        prepareHome?.Invoke(Home);
        EngineScenes.Register("SandBox", SandBox.Build);
        SceneManager.LoadScene("SandBox");
        EngineLoop.Frame();
        EngineLoop.Frame();
        return GameObject.FindWithTag("Scripting");
    }

    public static T Get<T>() where T : Component => GameObject.FindWithTag("Scripting").GetComponent<T>();

    /// <summary>
    /// Types each line into the console followed by Return, as the start does, runs frames, and returns the lines
    /// that the console's output area shows anew.
    /// </summary>
    public static List<string> Type(params string[] lines)
    {
        var console = Get<Console>();
        string shown = null;
        Action<string, string> watch = (name, text) => { if (name == "console_output") shown = text; };
        EngineScreen.TextShown += watch;
        try
        {
            if (!console.Visible)
            {
                console.Show();
                EngineLoop.Frame();
            }
            EngineLoop.Frame();
            string before = shown ?? "";
            foreach (string line in lines)
            {
                EngineInput.TypeText(line);
                EngineInput.TapKey(KeyCode.Return);
                EngineLoop.Frame();
                EngineLoop.Frame();
            }
            for (int i = 0; i < 5; i++)
                EngineLoop.Frame();
            string after = shown ?? "";
            string added = after.StartsWith(before) ? after.Substring(before.Length) : after;
            return new List<string>(added.Split('\n', StringSplitOptions.RemoveEmptyEntries));
        }
        finally
        {
            EngineScreen.TextShown -= watch;
        }
    }
}
