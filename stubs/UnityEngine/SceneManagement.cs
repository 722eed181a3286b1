// Stand-in for the game engine's scene loading (SceneManager, Scene, LoadSceneMode, AsyncOperation). There are no
// scene files: the start registers each scene by name with EngineScenes.Register as code that builds its objects.
// A load takes effect at the start of the next frame: in Single mode every object not kept by DontDestroyOnLoad is
// destroyed, then the builder runs and the scene becomes the active one, as the engine documents.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        bool _done;

        public bool isDone
        {
            get
            {
                Poll();
                return _done;
            }
        }
        public bool allowSceneActivation { get; set; } = true;

        internal override bool KeepWaiting => !isDone;

        /// <summary>Lets an operation that runs elsewhere finish on the main thread when it is looked at.</summary>
        internal virtual void Poll() { }

        internal void Complete() => _done = true;
    }

    /// <summary>
    /// Not an engine class: the scenes the start can load. Register("SandBox", build) makes
    /// SceneManager.LoadScene("SandBox") / LoadSceneAsync("SandBox") run build, which creates the scene's objects.
    /// </summary>
    public static class EngineScenes
    {
        static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation operation)> _pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        internal static readonly HashSet<GameObject> Kept = new HashSet<GameObject>();

        public static void Register(string name, Action build) => _builders[name] = build;

        internal static bool IsRegistered(string name) => _builders.ContainsKey(name);

        internal static void Queue(string name, LoadSceneMode mode, AsyncOperation operation) => _pending.Add((name, mode, operation));

        /// <summary>Called by EngineLoop at the start of a frame: runs the loads whose activation is allowed.</summary>
        internal static void RunPending()
        {
            foreach (var load in _pending.ToList())
            {
                if (!load.operation.allowSceneActivation) continue;
                _pending.Remove(load);
                if (load.mode == LoadSceneMode.Single)
                {
                    foreach (GameObject go in EngineLoop.AllGameObjects().Where(g => g.transform.parent == null && !Kept.Contains(g)).ToList())
                        if (go) go.DestroyNow();
                }
                SceneManager.Active = new Scene(load.name);
                EngineLoop.LoadScene(_builders[load.name]);
                load.operation.Complete();
            }
        }

        internal static void Reset()
        {
            _pending.Clear();
            Kept.Clear();
            SceneManager.Active = new Scene(null);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name) { this.name = name; }

        public string name { get; }
        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        internal static Scene Active;


        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!EngineScenes.IsRegistered(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var operation = new AsyncOperation();
            EngineScenes.Queue(sceneName, mode, operation);
            return operation;
        }
    }
}
