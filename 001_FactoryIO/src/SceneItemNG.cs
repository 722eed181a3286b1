/*
 * One tile in a scene list, showing a scene's name, description, date and a preview image that
 * falls back to a placeholder. ScenePreviewManagerNG creates and initializes each tile. Assigning
 * Container moves the tile into that tab's grid and points its click, double-click and delete
 * callbacks at that tab. Awake is guarded so Initialize can run it early when the tile is used
 * before Unity calls Awake. The preview arrives later through LoadPreview.
 */
using System;
using System.Runtime.CompilerServices;
using FactoryIO.Scripting;
using UnityEngine;

public class SceneItemNG : MonoBehaviour
{
    /// <summary>
    /// Set at the end of Awake so a second call, from Initialize or from Unity, returns at once.
    /// </summary>
    private bool _awoke;
    private UIButton _itemButton;
    private UIButton _deleteButton;
    private UIEventTrigger _eventTrigger;
    private UITexture _uiTexture;
    private Texture2D _previewTexture;
    public Texture2D _placeholderTexture;
    private MouseScrollUI _mouseScrollUI;
    private ScenesTabNG _container;

    public SavedScene.Info SceneInfo { get; private set; }

    public ScenesTabNG Container
    {
        get => this._container;
        set
        {
            // Reassigning the same container skips the reparent and rewiring.
            if (this._container == value)
                return;
            this._container = value;
            // A tile sits in one grid at a time; giving it a new container moves it and resets its
            // local transform.
            this.transform.parent = this._container.Grid.transform;
            this.transform.localPosition = Vector3.zero;
            this.transform.localRotation = Quaternion.identity;
            this.transform.localScale = Vector3.one;
            this.gameObject.layer = this._container.Grid.gameObject.layer;
            this._mouseScrollUI.scrollView = this._container.scrollView;
            // Each list is cleared before adding, so each event has exactly one handler and it
            // targets the current container.
            this._itemButton.onClick.Clear();
            this._itemButton.onClick.Add(new EventDelegate((EventDelegate.Callback)(() => this._container.SceneItemClicked(this))));
            this._eventTrigger.onDoubleClick.Clear();
            this._eventTrigger.onDoubleClick.Add(new EventDelegate((EventDelegate.Callback)(() => this._container.SceneItemDoubleClicked(this))));
            this._deleteButton.onClick.Clear();
            this._deleteButton.onClick.Add(new EventDelegate((EventDelegate.Callback)(() => this._container.SceneItemDeleteClicked(this))));
        }
    }

    private void Awake()
    {
        if (this._awoke)
            return;
        this._itemButton = this.GetComponent<UIButton>();
        this._deleteButton = this.transform.Find("DeleteButton").GetComponent<UIButton>();
        this._eventTrigger = this.GetComponent<UIEventTrigger>();
        this._uiTexture = this.transform.Find("Texture").GetComponent<UITexture>();
        this._uiTexture.mainTexture = (Texture) this._placeholderTexture;
        // RGB24 without mipmaps, sized to the widget; it is reused for every LoadPreview call.
        this._previewTexture = new Texture2D(this._uiTexture.width, this._uiTexture.height, TextureFormat.RGB24, false);
        this._mouseScrollUI = this.GetComponent<MouseScrollUI>();
        this._awoke = true;
    }

    public void Initialize(SavedScene.Info scene)
    {
        if (!this._awoke)
            this.Awake();
        this.SceneInfo = scene;
        this.transform.Find("TitleLabel").GetComponent<UILabel>().text = this.SceneInfo.Name;
        this.transform.Find("ContentLabel").GetComponent<UILabel>().text = this.SceneInfo.Description;
        Transform transform = this.transform.Find("DateLabel");
        transform.GetComponent<UILabel>().text = scene.Date.ToString("yyyy/MM/dd HH:mm");
        // The delete button and date label are shown only for the user's own saved scenes;
        // prebuilt scenes show neither.
        this._deleteButton.gameObject.SetActive(scene.Type == SavedScene.Type.MySavedScene);
        // Delete starts disabled and is enabled only while the pointer hovers the tile, through
        // OnHover.
        this._deleteButton.isEnabled = false;
        transform.gameObject.SetActive(scene.Type == SavedScene.Type.MySavedScene);
        this.GetComponent<TooltipTriggerNG>().tooltipMessage = scene.Description;
    }

    private void OnHover(bool isOver) => this._deleteButton.isEnabled = isOver;

    public void LoadPreview(byte[] data)
    {
        // Null data leaves the preview texture untouched and shows the placeholder again.
        if (data != null)
            ImageConversion.LoadImage(this._previewTexture, data);
        this._uiTexture.mainTexture = data == null ? (Texture) this._placeholderTexture : (Texture) this._previewTexture;
    }

    /// <summary>
    /// True only after a non-null image was loaded; a null load keeps it false.
    /// </summary>
    public bool PreviewLoaded => this._uiTexture.mainTexture != this._placeholderTexture;
}
