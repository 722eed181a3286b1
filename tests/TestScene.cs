using System;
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

    public static GameObject Load()
    {
        EngineLoop.Reset();
        Home = Path.Combine(Path.GetTempPath(), "sim-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Home);
        Environment.SetEnvironmentVariable("HOME", Home);
        EngineIO.MemoryMap.InstancePath = Path.Combine(Home, "EngineIO.MemoryMap");
        EngineScenes.Register("SandBox", SandBox.Build);
        SceneManager.LoadScene("SandBox");
        EngineLoop.Frame();
        EngineLoop.Frame();
        return GameObject.FindWithTag("Scripting");
    }

    public static T Get<T>() where T : Component => GameObject.FindWithTag("Scripting").GetComponent<T>();
}
