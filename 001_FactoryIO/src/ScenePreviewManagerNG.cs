/*
 * Keeps one SceneItemNG tile for each user scene and each prebuilt scene, keyed by path plus the
 * date's text. This means a scene whose date changes gets a new key and a new tile. While Active,
 * each listing change from SceneProxy triggers a rebuild. The rebuild destroys tiles whose keys
 * vanished, creates tiles for new keys, and queues those with a lazy loader that fetches
 * screenshots. It then raises PreviewsChanged so tabs re-lay out. Changes while inactive are
 * ignored until the next activation rebuilds everything.
 */
using System;
using System.Collections.Generic;
using FactoryIO.Scripting;
using UnityEngine;

public class ScenePreviewManagerNG : MonoBehaviour
{
    public GameObject _sceneItemPrefab;
    /// <summary>
    /// User scenes and prebuilt scenes are kept in separate maps so each tab can read just its own
    /// set.
    /// </summary>
    private Dictionary<string, SceneItemNG> _sceneItems = new Dictionary<string, SceneItemNG>();
    private Dictionary<string, SceneItemNG> _prebuiltItems = new Dictionary<string, SceneItemNG>();
    private LazyActionsPriority<SceneItemNG> _loader;
    private SceneProxy _proxy;
    public FioEvent PreviewsChanged = new FioEvent();
    /// <summary>
    /// These lists are reused across rebuilds and cleared before each use.
    /// </summary>
    private List<string> _sceneKeys = new List<string>();
    private List<string> _prebuiltKeys = new List<string>();
    private List<string> _toRemove = new List<string>();
    private bool _active;

    public Dictionary<string, SceneItemNG> SceneItems => this._sceneItems;

    public Dictionary<string, SceneItemNG> PrebuiltItems => this._prebuiltItems;

    public bool Active
    {
        get => this._active;
        set
        {
            // Deactivating only stops rebuilds; activating also rebuilds at once to catch changes
            // missed while inactive.
            if (value == this._active)
                return;
            this._active = value;
            if (!this._active)
                return;
            this.UpdatePreviews();
        }
    }

    private void Awake()
    {
        this._proxy = new SceneProxy(GameObject.FindWithTag("Scripting").GetComponent<Scene>());
        this._proxy.register_in_savescenes_list_changed(new Action(this.SceneListChanged));
        this._loader = new LazyActionsPriority<SceneItemNG>((Action<SceneItemNG>) (s =>
        {
            // Tiles that already show a preview are skipped, so each screenshot is fetched at most
            // once per tile.
            if (s.PreviewLoaded)
                return;
            s.LoadPreview(this._proxy.get_scene_screenshot(s.SceneInfo));
        }), this.gameObject, (Func<SceneItemNG, bool>) (s => s.gameObject.activeSelf), 10f);
    }

    private void OnDestroy()
    {
        if (this._proxy == null)
            return;
        this._proxy.unregister_from_savescenes_list_changed(new Action(this.SceneListChanged));
    }

    private void SceneListChanged()
    {
        if (!this._active)
            return;
        this.UpdatePreviews();
    }

    private void UpdatePreviews()
    {
        SavedScene.Info[] myScenes = this._proxy.get_my_scenes();
        SavedScene.Info[] prebuiltScenes = this._proxy.get_prebuilt_scenes();
        this._sceneKeys.Clear();
        foreach (SavedScene.Info info in myScenes)
        {
            // The date is part of the key, so resaving a scene with a new date makes the old tile
            // stale: it is destroyed below and a fresh one created.
            this._sceneKeys.Add(info.Path + info.Date.ToString());
        }
        this._prebuiltKeys.Clear();
        foreach (SavedScene.Info info in prebuiltScenes)
        {
            this._prebuiltKeys.Add(info.Path + info.Date.ToString());
        }
        // Stale keys are gathered first and removed afterward, because removing from a Dictionary
        // while enumerating it throws.
        this._toRemove.Clear();
        foreach (KeyValuePair<string, SceneItemNG> sceneItem in this._sceneItems)
        {
            if (!this._sceneKeys.Contains(sceneItem.Key))
                this._toRemove.Add(sceneItem.Key);
        }
        int sceneToRemove = 0;
        for (int count = this._toRemove.Count; sceneToRemove < count; ++sceneToRemove)
        {
            // Destroy takes effect at the end of the frame, but the dictionary entry is dropped
            // immediately, so later lookups no longer see the tile.
            UnityEngine.Object.Destroy(this._sceneItems[this._toRemove[sceneToRemove]].gameObject);
            this._sceneItems.Remove(this._toRemove[sceneToRemove]);
        }
        this._toRemove.Clear();
        foreach (KeyValuePair<string, SceneItemNG> prebuiltItem in this._prebuiltItems)
        {
            if (!this._prebuiltKeys.Contains(prebuiltItem.Key))
                this._toRemove.Add(prebuiltItem.Key);
        }
        int prebuiltToRemove = 0;
        for (int count = this._toRemove.Count; prebuiltToRemove < count; ++prebuiltToRemove)
        {
            UnityEngine.Object.Destroy(this._prebuiltItems[this._toRemove[prebuiltToRemove]].gameObject);
            this._prebuiltItems.Remove(this._toRemove[prebuiltToRemove]);
        }
        int sceneIndex = 0;
        for (int length = myScenes.Length; sceneIndex < length; ++sceneIndex)
        {
            // _sceneKeys was filled in the same order as myScenes, so sceneIndex pairs each key
            // with its scene.
            string sceneKey = this._sceneKeys[sceneIndex];
            // Existing tiles are kept as they are, with their previews. Two scenes with the same
            // key yield only one tile, because the second is skipped here.
            if (!this._sceneItems.ContainsKey(sceneKey))
            {
                SceneItemNG sceneItem = this.CreateSceneItem(myScenes[sceneIndex], this._sceneItemPrefab);
                this._sceneItems.Add(sceneKey, sceneItem);
                this._loader.Add(sceneItem);
            }
        }
        int prebuiltIndex = 0;
        for (int length = prebuiltScenes.Length; prebuiltIndex < length; ++prebuiltIndex)
        {
            string prebuiltKey = this._prebuiltKeys[prebuiltIndex];
            if (!this._prebuiltItems.ContainsKey(prebuiltKey))
            {
                SceneItemNG sceneItem = this.CreateSceneItem(prebuiltScenes[prebuiltIndex], this._sceneItemPrefab);
                this._prebuiltItems.Add(prebuiltKey, sceneItem);
                this._loader.Add(sceneItem);
            }
        }
        // Raised after every rebuild, even when nothing was added or removed.
        this.PreviewsChanged.Invoke();
    }

    private SceneItemNG CreateSceneItem(SavedScene.Info scene, GameObject prefab)
    {
        // New tiles are parented under this manager; a tab later reparents them by setting
        // Container.
        SceneItemNG component = NGUITools.AddChild(this.gameObject, prefab).GetComponent<SceneItemNG>();
        component.Initialize(scene);
        return component;
    }
}
