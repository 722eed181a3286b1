/*
 * Builds and maintains an NGUI panel section for OPC client points, where each row is a socket
 * centered in the background with an input tag on one side and an output tag on the other.
 * AddPointTagItem creates and records rows, Configurate sizes the background and anchors them in
 * list order, and Update deactivates rows scrolled out of the enclosing panel's view through two
 * LazyActions queues. Working shows or hides a loading animation child.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OPCClientDAChunkNG : MonoBehaviour
{
    public Vector2 backgroundPadding;
    public Vector2 itemPadding;
    private UIPanel _container;
    private UISprite _background;
    private UILabel _descriptionLabel;
    private UIInput _descriptionInput;
    private UIWidget _socketsTop;
    private UIWidget _socketsBottom;
    private UIWidget _chunkTop;
    private UIWidget _chunkBottom;
    /// <summary>
    /// The LoadingContainer/LoadingAnim child; Working reads and sets its active state.
    /// </summary>
    private GameObject _workingGO;
    /// <summary>
    /// One entry per row, laid out top to bottom and culled in list order.
    /// </summary>
    private List<IOItem> _items = new List<IOItem>();
    private LazyActions<IOItem> _itemEnable;
    private LazyActions<IOItem> _itemDisable;
    /// <summary>
    /// Lets Configurate and the Description setter run Awake on demand while Awake itself runs its
    /// body only once.
    /// </summary>
    protected bool awoke = false;
    private bool _forceVisibilityUpdate = false;
    private Vector2 _cachedClip;
    private float _visibilityUpdateTimeout;
    /// <summary>
    /// Doubles as the throttle interval in seconds, scaled by Time.timeScale, and as the fraction
    /// of the visible height added as margin above and below the clip band.
    /// </summary>
    private const float MinVisibilityUpdateInterval = 0.1f;

    protected virtual void Awake()
    {
        if (awoke)
            return;
        _container = GetComponentInParent<UIPanel>();
        _background = GetComponent<UISprite>();
        var label = transform.Find("DescriptionLabel");
        if (label != null)
        {
            _descriptionLabel = label.GetComponent<UILabel>();
            _descriptionInput = label.GetComponent<UIInput>();
        }
        label = transform.Find("ControlsTopWidget");
        if (label != null)
        {
            _socketsTop = label.GetComponent<UIWidget>();
        }
        label = transform.Find("ControlsBottomWidget");
        if (label != null)
        {
            _socketsBottom = label.GetComponent<UIWidget>();
        }
        label = transform.Find("TopWidget");
        if (label != null)
        {
            _chunkTop = label.GetComponent<UIWidget>();
        }
        label = transform.Find("BottomWidget");
        if (label != null)
        {
            _chunkBottom = label.GetComponent<UIWidget>();
        }
        label = transform.Find("LoadingContainer/LoadingAnim");
        if (label != null)
        {
            _workingGO = label.gameObject;
        }

        // Each queued action switches a row's socket and both tags together.
        _itemEnable = new LazyActions<IOItem>(i =>
            {
                i.socket.gameObject.SetActive(true);
                i.inputTag.gameObject.SetActive(true);
                i.outputTag.gameObject.SetActive(true);
            },
            gameObject, 4);
        _itemDisable = new LazyActions<IOItem>(i =>
            {
                i.socket.gameObject.SetActive(false);
                i.inputTag.gameObject.SetActive(false);
                i.outputTag.gameObject.SetActive(false);
            },
            gameObject, 2);
        awoke = true;
    }

    /// <summary>
    /// Destroys the three GameObjects of each row and empties the list; Configurate must run again
    /// to shrink the background.
    /// </summary>
    [ContextMenu("Clear")]
    public virtual void ClearItems()
    {
        for (int i = 0, c = _items.Count; i < c; i++)
        {
            Destroy(_items[i].socket.gameObject);
            Destroy(_items[i].inputTag.gameObject);
            Destroy(_items[i].outputTag.gameObject);
        }
        _items.Clear();
    }

    /// <summary>
    /// Maps the panel's world corners 2 and 0 into background-local space to get the visible band's
    /// top (clip.x) and bottom (clip.y), then widens it by 10% of its height each way. For a band
    /// from 150 to -50 the margin is 20, giving (170, -70).
    /// </summary>
    private void Update()
    {
        Vector3[] containerCorners = _container.worldCorners;
        var clip = new Vector2(
            _background.cachedTransform.InverseTransformPoint(containerCorners[2]).y,
            _background.cachedTransform.InverseTransformPoint(containerCorners[0]).y);

        float clipOffset = (clip.x - clip.y) * MinVisibilityUpdateInterval;
        clip += new Vector2(clipOffset, -clipOffset);

        // Runs only when the band has moved and the throttle has elapsed, unless Configurate set
        // the force flag.
        if (!_forceVisibilityUpdate && (clip == _cachedClip || Time.time < _visibilityUpdateTimeout))
        {
            return;
        }

        _forceVisibilityUpdate = false;
        _cachedClip = clip;
        _visibilityUpdateTimeout = Time.time + MinVisibilityUpdateInterval * Time.timeScale;

        // Because the test below compares against activeSelf, a row whose earlier queued change
        // has not yet applied is judged again here.
        _itemEnable.Cancel();
        _itemDisable.Cancel();

        for (int i = 0, c = _items.Count; i < c; i++)
        {
            IOItem io = _items[i];
            DWSocketNG socket = io.socket;

            float y = socket.MainRect.cachedTransform.localPosition.y;
            Vector3[] localCorners = socket.MainRect.localCorners;
            // A row counts as visible when its socket rectangle, shifted by its local y, overlaps
            // the band; only the socket is tested.
            bool visible = localCorners[0].y + y < clip.x && localCorners[2].y + y > clip.y;

            if (socket.gameObject.activeSelf != visible)
            {
                (visible ? _itemEnable : _itemDisable).Add(io);
            }
        }
    }

    /// <summary>
    /// Sizes the background for all rows and anchors each one; call it after adding or clearing
    /// rows.
    /// </summary>
    public virtual void Configurate()
    {
        if (!awoke)
            Awake();
        int itemsCount = _items.Count;

        // The first socket's height, or 22 with no rows, is used for every row.
        int itemHeight = _items.Count > 0
            ? _items[0].socket.MainRect.height
            : 22;

        if (_descriptionLabel != null)
        {
            _descriptionLabel.UpdateAnchors();
        }

        int heightChunk = 0;
        if (_socketsTop && _chunkTop)
        {
            _chunkTop.UpdateAnchors();
            _chunkTop.UpdateAnchors();
            _socketsTop.UpdateAnchors();
            _socketsTop.UpdateAnchors();
            // Each edge is local position plus corner 1's y; the difference is the space above the
            // socket region.
            int topSize = Mathf.RoundToInt(_chunkTop.cachedTransform.localPosition.y + _chunkTop.localCorners[1].y);
            int topSocketSize = Mathf.RoundToInt(_socketsTop.cachedTransform.localPosition.y + _socketsTop.localCorners[1].y);
            heightChunk += (topSize - topSocketSize);
        }
        // Example: 4 rows of height 24 with itemPadding.y 2 give 96 + 6 = 102; with no rows the
        // gap term stays zero.
        heightChunk += itemHeight * itemsCount + (int)itemPadding.y * Mathf.Max(itemsCount - 1, 0);
        heightChunk += (int)backgroundPadding.y * 2;
        if (_socketsBottom && _chunkBottom)
        {
            _socketsBottom.UpdateAnchors();
            _socketsBottom.UpdateAnchors();
            _chunkBottom.UpdateAnchors();
            _chunkBottom.UpdateAnchors();
            int botmSocketSize = Mathf.RoundToInt(_socketsBottom.cachedTransform.localPosition.y + _socketsBottom.localCorners[1].y);
            int bottomSize = Mathf.RoundToInt(_chunkBottom.cachedTransform.localPosition.y + _chunkBottom.localCorners[1].y);
            heightChunk += (botmSocketSize - bottomSize);
        }

        // Keeps the top fixed and moves the bottom anchor so the background spans heightChunk
        // units.
        _background.bottomAnchor.absolute = _background.topAnchor.absolute - heightChunk;
        _background.UpdateAnchors();

        IOItem prevItem = null;
        for (int i = 0; i < itemsCount; i++)
        {
            IOItem item = _items[i];
            // The first row is centered on the background: width 40 gives offsets -20 and +20 from
            // the middle, and it sits backgroundPadding.y below the socket region's top.
            if (prevItem == null)
            {
                UIWidget socket = item.socket.MainRect;
                socket.leftAnchor.SetAnchor(_background.transform, 0.5f, -socket.width / 2);
                socket.rightAnchor.SetAnchor(_background.transform, 0.5f, socket.width / 2);
                socket.topAnchor.SetAnchor(_socketsTop.transform, 1, -(int)backgroundPadding.y);
                socket.bottomAnchor.SetAnchor(_socketsTop.transform, 1, -((int)backgroundPadding.y + socket.height));
            }
            else
            {
                // Later rows use AnchorBelow on the previous socket with a gap of itemPadding.y.
                item.socket.MainRect.AnchorBelow(prevItem.socket.transform, (int)itemPadding.y);
            }
            item.socket.MainRect.UpdateAnchors();
            item.socket.MainRect.UpdateAnchors();
            // The input tag goes on the socket's left and the output tag on its right, both
            // itemPadding.x away.
            item.inputTag.ItemSprite.AnchorLeftOf(item.socket.transform, (int)itemPadding.x);
            item.outputTag.ItemSprite.AnchorRightOf(item.socket.transform, (int)itemPadding.x);
            item.inputTag.ItemSprite.UpdateAnchors();
            item.inputTag.ItemSprite.UpdateAnchors();
            item.outputTag.ItemSprite.UpdateAnchors();
            item.outputTag.ItemSprite.UpdateAnchors();
            prevItem = _items[i];
        }
        _forceVisibilityUpdate = true;
    }

    /// <summary>
    /// Instantiates three prefabs as children; the tags are Bit tags of Input and Output memory
    /// type, and the socket is initialized as Input. No position is set until Configurate runs.
    /// </summary>
    public void AddPointTagItem(GameObject inputTagItemPrefab, GameObject outputTagItemPrefab, GameObject socketPrefab, out DWTagItemNG inputTag, out DWTagItemNG outputTag, out DWOPCSocketNG socket)
    {
        socket = NGUITools.AddChild(gameObject, socketPrefab).AddComponent<DWOPCSocketNG>();
        inputTag = NGUITools.AddChild(gameObject, inputTagItemPrefab).AddComponent<DWTagItemNG>();
        outputTag = NGUITools.AddChild(gameObject, outputTagItemPrefab).AddComponent<DWTagItemNG>();

        inputTag.Initialize(null, EngineIO.MemoryType.Input, PointIO.DataType.Bit);
        outputTag.Initialize(null, EngineIO.MemoryType.Output, PointIO.DataType.Bit);

        socket.Initialize(EngineIO.MemoryType.Input);
        // One above this object's widget depth, so NGUI draws the socket over the chunk.
        socket.GetComponent<UIWidget>().depth = GetComponent<UIWidget>().depth + 1;

        _items.Add(new IOItem(inputTag, socket, outputTag));
    }

    public string Description
    {
        get
        {
            return _descriptionInput.value;
        }
        set
        {
            // The setter can run before Unity calls Awake, so it calls Awake itself; with no
            // UIInput on DescriptionLabel, the value is dropped.
            if (!awoke) Awake();
            if (!_descriptionInput) return;
            _descriptionInput.value = value;
        }
    }

    public bool Working
    {
        get
        {
            return _workingGO.activeSelf;
        }
        set
        {
            _workingGO.SetActive(value);
        }
    }

    /// <summary>
    /// Groups a row's socket with its input and output tags; the socket's MainRect drives layout
    /// and culling.
    /// </summary>
    private class IOItem
    {
        public DWTagItemNG inputTag;
        public DWSocketNG socket;
        public DWTagItemNG outputTag;

        public IOItem(DWTagItemNG inputTagItem, DWSocketNG socketItem, DWTagItemNG outputTagItem)
        {
            inputTag = inputTagItem;
            socket = socketItem;
            outputTag = outputTagItem;
        }
    };
}
