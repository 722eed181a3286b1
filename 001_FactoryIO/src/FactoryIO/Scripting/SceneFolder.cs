/*
 * Keeps an in-memory index of the saved scene files in one directory, keyed by lower-cased scene
 * name. Setting Path creates the directory if needed, can require it to be writable, and starts a
 * file system watcher. The watcher only sets NeedsRefresh, and the index is rebuilt only when a
 * caller runs Refresh, which then raises Changed. Delete removes both the file and its index
 * entry, and Dispose stops the watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace FactoryIO.Scripting
{
    public class SceneFolder : IDisposable
    {
        public event Action Changed;

        public string Path
        {
            get { return _path; }
            set { ChangePath(value); }
        }

        public bool NeedsRefresh { get; private set; }

        public IEnumerable<SavedScene.Info> Infos => _scenes.Values;

        /// <summary>
        /// Throws KeyNotFoundException for an unknown name, so callers can check Contains first.
        /// </summary>
        public SavedScene.Info this[string name] => _scenes[name.ToLower()];

        private readonly Dictionary<string, SavedScene.Info> _scenes = new Dictionary<string, SavedScene.Info>();
        private readonly App _app;
        private readonly Console _console;
        private readonly bool _needsWritePermissions;

        private FileSystemWatcher _fsWatcher;
        private string _path;
        private bool _disposed;

        public SceneFolder(App app, Console console, bool needsWritePermissions)
        {
            _app = app;
            _console = console;
            _needsWritePermissions = needsWritePermissions;
        }

        public void Refresh()
        {
            // Keyed by the date stored in each scene, so the list stays sorted oldest to newest.
            var infos = new SortedList<DateTime, SavedScene.Info>();
            foreach (var scene in Directory.GetFiles(_path, $"*.{_app.FileExtension}"))
            {
                try
                {
                    var info = SavedScene.GetInfo(_app, scene);
                    var date = info.Date;
                    // Two scenes with the same date would collide on the key, so the date is
                    // nudged by 0 to 100 random ticks up to ten times. If it still collides, Add
                    // throws, and that scene is logged as failed.
                    for (int i = 0; infos.ContainsKey(date) && i < 10; date = date.AddTicks((long)(UnityEngine.Random.value * 100f)), ++i) { }
                    infos.Add(date, info);
                }
                catch (Exception ex)
                {
                    Debug.Log("Failed to load: " + scene);
                    Debug.LogException(ex);
                }
            }

            _scenes.Clear();
            // Walks the sorted list backwards, so scenes are added newest first.
            for (int i = infos.Count - 1; i >= 0; --i)
            {
                var kvp = infos.ElementAt(i);
                _scenes.Add(kvp.Value.Name.ToLower(), kvp.Value);
            }

            // Cleared only here, so watcher events flag the index without rescanning it.
            NeedsRefresh = false;
            Changed?.Invoke();
        }

        public bool Contains(string name)
        {
            return _scenes.ContainsKey(name.ToLower());
        }

        public void Delete(string name)
        {
            name = name.ToLower();
            if (!_scenes.TryGetValue(name, out var info))
            {
                return;
            }

            if (File.Exists(info.Path))
            {
                File.Delete(info.Path);
            }

            _scenes.Remove(name);
        }

        private void ChangePath(string path)
        {
            // An unchanged path keeps the current watcher and does not flag a refresh.
            if (path == _path)
            {
                return;
            }

            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                if (_needsWritePermissions && !IsDirectoryWritable(path))
                {
                    throw new Exception("No write permissions");
                }
            }
            catch (Exception ex)
            {
                // On failure the previous path and watcher stay in place.
                _console.WriteError($"Failed to set scenes folder '{path}': {ex.Message}.");
                return;
            }

            _path = path;
            NeedsRefresh = true;

            _fsWatcher?.Dispose();
            _fsWatcher = null;
            if (_path == null)
            {
                return;
            }

            _fsWatcher = new FileSystemWatcher
            {
                Path = _path,
                Filter = $"*.{_app.FileExtension}",
                EnableRaisingEvents = true,
            };
            _fsWatcher.Changed += OnChanged;
            _fsWatcher.Created += OnChanged;
            _fsWatcher.Deleted += OnChanged;
            _fsWatcher.Renamed += OnChanged;

            // Runs on the watcher's event thread and only raises the flag; the rescan waits for
            // Refresh.
            void OnChanged(object _, FileSystemEventArgs __)
            {
                NeedsRefresh = true;
            }
        }

        private bool IsDirectoryWritable(string dirPath)
        {
            try
            {
                // Probes for write access by creating a randomly named file, which DeleteOnClose
                // removes as soon as it is closed.
                using (var file = File.Create(System.IO.Path.Combine(dirPath, System.IO.Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls do nothing.
            if (_disposed)
            {
                return;
            }

            _fsWatcher?.Dispose();
            _fsWatcher = null;
            _disposed = true;
        }
    }
}
