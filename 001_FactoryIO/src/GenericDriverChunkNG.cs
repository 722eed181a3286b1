/*
 * Builds and maintains an NGUI panel section listing driver I/O points, with input items stacked
 * in one column and output items in the other; each item is a socket widget plus a tag widget
 * created from prefabs. The Add…TagItem methods only create and record items, so Configurate must
 * run afterwards to size the background to the item count and anchor every socket and tag. Each
 * frame, Update works out which part of the background the enclosing UIPanel shows, then queues
 * items to be activated or deactivated through two LazyActions queues. Configurate and the
 * Description setter can invoke Awake early, and the awoke flag stops it from running twice.
 */
using System;
using System.Collections.Generic;
using static PointIO;
using UnityEngine;

public class GenericDriverChunkNG : MonoBehaviour
{
    /// <summary>
    /// x insets a column's first socket from the background's left or right edge; y is the gap
    /// below the socket region's top and is added twice to the background height.
    /// </summary>
    public Vector2 backgroundPadding;
    /// <summary>
    /// x is the gap between a tag and its socket; y is the gap between consecutive sockets and is
    /// counted once per gap, so n rows add (n - 1) * y.
    /// </summary>
    public Vector2 itemPadding;
    /// <summary>
    /// Read only in PositionItem, so a change takes effect at the next Configurate.
    /// </summary>
    public bool hideItemIcon;
    protected UIPanel _container;
    private UISprite _background;
    private UILabel _descriptionLabel;
    private UIInput _descriptionInput;
    private UIWidget _socketsTop;
    private UIWidget _socketsBottom;
    private UIWidget _chunkTop;
    private UIWidget _chunkBottom;
    /// <summary>
    /// The two lists are laid out and culled index by index, pairing element i of one with element
    /// i of the other; the tail of the longer list is handled in a second loop.
    /// </summary>
    private List<IOItem> _inputItems = new List<IOItem>();
    private List<IOItem> _outputItems = new List<IOItem>();
    private LazyActions<IOItem> _itemEnable;
    private LazyActions<IOItem> _itemDisable;
    /// <summary>
    /// Checked by Configurate and the Description setter so they can run Awake on demand; once set,
    /// Awake returns early and the cached widgets and queues are not rebuilt.
    /// </summary>
    protected bool awoke = false;
    /// <summary>
    /// Set by Configurate so the next Update evaluates visibility even if the clip is unchanged or
    /// the throttle has not elapsed.
    /// </summary>
    private bool _forceVisibilityUpdate = false;
    /// <summary>
    /// Visible band from the last evaluated Update, in background-local space: x is the top, y is
    /// the bottom.
    /// </summary>
    private Vector2 _cachedClip;
    private float _visibilityUpdateTimeout;
    /// <summary>
    /// Serves both as the throttle interval in seconds, scaled by Time.timeScale, and as the
    /// fraction of the visible height added as margin above and below the band.
    /// </summary>
    private const float MinVisibilityUpdateInterval = 0.1f;

    /// <summary>
    /// Any named child that is absent leaves its field null; Configurate skips the top or bottom
    /// measurement when either widget of that pair is missing.
    /// </summary>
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
        // Each queued action switches an item's socket and tag together.
        _itemEnable = new LazyActions<IOItem>(i =>
            {
                i.socket.gameObject.SetActive(true);
                i.tag.gameObject.SetActive(true);
            }, gameObject, 4);
        _itemDisable = new LazyActions<IOItem>(i =>
            {
                i.socket.gameObject.SetActive(false);
                i.tag.gameObject.SetActive(false);
            }, gameObject, 2);
        awoke = true;
    }

    /// <summary>
    /// Destroys both GameObjects of every item and empties the lists; the background keeps its
    /// height until Configurate runs again.
    /// </summary>
    [ContextMenu("Clear")]
    public virtual void ClearItems()
    {
        for (int i = 0, c = _inputItems.Count; i < c; i++)
        {
            Destroy(_inputItems[i].tag.gameObject);
            Destroy(_inputItems[i].socket.gameObject);
        }
        for (int i = 0, c = _outputItems.Count; i < c; i++)
        {
            Destroy(_outputItems[i].tag.gameObject);
            Destroy(_outputItems[i].socket.gameObject);
        }
        _inputItems.Clear();
        _outputItems.Clear();
    }

    /// <summary>
    /// Maps the panel's world corners 2 and 0 into background-local space to get the top (clip.x)
    /// and bottom (clip.y) of the visible band, then widens it.
    /// </summary>
    protected virtual void Update()
    {
        // Priority: Input -> Output

        Vector3[] containerCorners = _container.worldCorners;
        var clip = new Vector2(
            _background.cachedTransform.InverseTransformPoint(containerCorners[2]).y,
            _background.cachedTransform.InverseTransformPoint(containerCorners[0]).y);

        // Example: a band from 200 down to -100 is 300 high, so the margin is 30 and clip becomes
        // (230, -130), enabling items just outside the view before they scroll in.
        float clipOffset = (clip.x - clip.y) * MinVisibilityUpdateInterval;
        clip += new Vector2(clipOffset, -clipOffset);

        // A moved band waits until the timeout passes, and an unchanged band returns early even
        // after it passes; only the force flag bypasses both.
        if (!_forceVisibilityUpdate && (clip == _cachedClip || Time.time < _visibilityUpdateTimeout))
        {
            return;
        }

        _forceVisibilityUpdate = false;
        _cachedClip = clip;
        // With timeScale 2, the next evaluation waits until Time.time has advanced 0.2.
        _visibilityUpdateTimeout = Time.time + MinVisibilityUpdateInterval * Time.timeScale;

        // The check below compares against activeSelf, so an item whose earlier queued change has
        // not yet applied is judged again in this pass.
        _itemEnable.Cancel();
        _itemDisable.Cancel();

        int minItems = Mathf.Min(_inputItems.Count, _outputItems.Count);
        int maxItems = Mathf.Max(_inputItems.Count, _outputItems.Count);
        // With 5 inputs and 3 outputs, indices 0 to 2 are checked as pairs and indices 3 and 4
        // come from the input list; with equal counts the tail loop does not run.
        List<IOItem> extraList = _inputItems.Count > _outputItems.Count ? _inputItems : _outputItems;
        for (int i = 0; i < minItems; i++)
        {
            DWSocketNG socket1 = _inputItems[i].socket;
            DWSocketNG socket2 = _outputItems[i].socket;

            float y1 = socket1.MainRect.cachedTransform.localPosition.y;
            float y2 = socket2.MainRect.cachedTransform.localPosition.y;

            Vector3[] localCorners1 = socket1.MainRect.localCorners;
            Vector3[] localCorners2 = socket2.MainRect.localCorners;

            // Visible when the socket rectangle, offset by its local y, overlaps the band: its
            // bottom (corner 0) is below clip.x and its top (corner 2) is above clip.y. The tag is
            // switched with the socket and is not tested.
            bool visible1 = localCorners1[0].y + y1 < clip.x && localCorners1[2].y + y1 > clip.y;
            bool visible2 = localCorners2[0].y + y2 < clip.x && localCorners2[2].y + y2 > clip.y;

            if (socket1.gameObject.activeSelf != visible1)
            {
                (visible1 ? _itemEnable : _itemDisable).Add(_inputItems[i]);
            }
            if (socket2.gameObject.activeSelf != visible2)
            {
                (visible2 ? _itemEnable : _itemDisable).Add(_outputItems[i]);
            }
        }

        for (int i = minItems; i < maxItems; i++)
        {
            IOItem item = extraList[i];
            DWSocketNG socket = item.socket;
            float y = socket.MainRect.cachedTransform.localPosition.y;
            Vector3[] localCorners = socket.MainRect.localCorners;
            bool visible = localCorners[0].y + y < clip.x && localCorners[2].y + y > clip.y;

            if (socket.gameObject.activeSelf != visible)
            {
                (visible ? _itemEnable : _itemDisable).Add(item);
            }
        }
    }

    /// <summary>
    /// Sizes the background to the longer column and anchors every item; call it after adding or
    /// clearing items.
    /// </summary>
    public virtual void Configurate()
    {
        if (!awoke)
            Awake();
        int minItems = Mathf.Min(_inputItems.Count, _outputItems.Count);
        int maxItems = Mathf.Max(_inputItems.Count, _outputItems.Count);
        bool deltaInput = _inputItems.Count > _outputItems.Count;

        // Taken from the first input socket, else the first output socket, else 22, and applied to
        // every row.
        int itemHeight = _inputItems.Count > 0
            ? _inputItems[0].socket.MainRect.height
            : _outputItems.Count > 0
                ? _outputItems[0].socket.MainRect.height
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
            // Measured as local position plus corner 1's y, so the difference is the space between
            // the chunk's top widget and the socket region's top.
            int topSize = Mathf.RoundToInt(_chunkTop.cachedTransform.localPosition.y + _chunkTop.localCorners[1].y);
            int topSocketSize = Mathf.RoundToInt(_socketsTop.cachedTransform.localPosition.y + _socketsTop.localCorners[1].y);
            heightChunk += (topSize - topSocketSize);
        }
        // Example: height 22, 3 rows and itemPadding.y 4 give 66 + 8 = 74, and backgroundPadding.y
        // 5 then adds 10. With no items, Mathf.Max keeps the gap term at zero.
        heightChunk += itemHeight * maxItems + (int)itemPadding.y * Mathf.Max(maxItems - 1, 0);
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

        // The bottom anchor is set relative to the top anchor, so the background grows heightChunk
        // units downward from its top.
        _background.bottomAnchor.absolute = _background.topAnchor.absolute - heightChunk;
        _background.UpdateAnchors();

        IOItem prevIn = null;
        IOItem prevOut = null;
        // Inputs go on the left (right = false) and outputs on the right, each column chained to
        // its own previous item.
        for (int i = 0; i < minItems; i++)
        {
            IOItem currentIn = _inputItems[i];
            IOItem currentOut = _outputItems[i];
            PositionItem(currentIn, prevIn, false);
            PositionItem(currentOut, prevOut, true);
            prevIn = currentIn;
            prevOut = currentOut;
        }

        var deltaList = deltaInput ? _inputItems : _outputItems;
        // The tail continues under the last paired item of the longer list; if one list is empty,
        // minItems is 0 and the first tail item anchors to the top.
        IOItem prevDelta = deltaInput ? prevIn : prevOut;
        for (int i = minItems; i < maxItems; i++)
        {
            PositionItem(deltaList[i], prevDelta, !deltaInput);
            prevDelta = deltaList[i];
        }
        _forceVisibilityUpdate = true;
    }

    /// <summary>
    /// The first socket of a column is pinned to a background edge, backgroundPadding.y below the
    /// socket region's top; later sockets use AnchorBelow on the previous socket with
    /// itemPadding.y.
    /// </summary>
    private void PositionItem(IOItem item, IOItem previous, bool right)
    {
        if (previous == null)
        {
            UIWidget socket = item.socket.MainRect;
            if (right)
            {
                // Example: width 22 and backgroundPadding.x 8 put the socket between 30 and 8
                // units inside the right edge.
                socket.leftAnchor.SetAnchor(_background.transform, 1, -((int)backgroundPadding.x + socket.width));
                socket.rightAnchor.SetAnchor(_background.transform, 1, -(int)backgroundPadding.x);
            }
            else
            {
                // With the same numbers, the socket spans from 8 to 30 units inside the left edge.
                socket.leftAnchor.SetAnchor(_background.transform, 0, (int)backgroundPadding.x);
                socket.rightAnchor.SetAnchor(_background.transform, 0, (int)backgroundPadding.x + socket.width);
            }
            socket.topAnchor.SetAnchor(_socketsTop.transform, 1, -(int)backgroundPadding.y);
            socket.bottomAnchor.SetAnchor(_socketsTop.transform, 1, -((int)backgroundPadding.y + socket.height));
        }
        else
        {
            item.socket.MainRect.AnchorBelow(previous.socket.transform, (int)itemPadding.y);
        }
        item.socket.MainRect.UpdateAnchors();
        item.socket.MainRect.UpdateAnchors();

        // The tag is anchored to the right of right-column sockets and to the left of the others,
        // itemPadding.x away.
        if (right)
        {
            item.tag.ItemSprite.AnchorRightOf(item.socket.transform, (int)itemPadding.x);
        }
        else
        {
            item.tag.ItemSprite.AnchorLeftOf(item.socket.transform, (int)itemPadding.x);
        }
        item.tag.ItemSprite.UpdateAnchors();
        item.tag.ItemSprite.UpdateAnchors();
        item.tag.Icon.enabled = !hideItemIcon;
    }

    /// <summary>
    /// Instantiates both prefabs as children, attaches the socket type in the name, initializes
    /// socket and tag with the same memory type and appends the pair; nothing is positioned until
    /// Configurate runs.
    /// </summary>
    public void AddInputBitTagItem(GameObject tagItemPrefab, GameObject socketPrefab, out DWTagItemNG tag, out DWBitSocketNG socket)
    {
        socket = NGUITools.AddChild(gameObject, socketPrefab).AddComponent<DWBitSocketNG>();
        tag = NGUITools.AddChild(gameObject, tagItemPrefab).AddComponent<DWTagItemNG>();
        socket.Initialize(EngineIO.MemoryType.Input);
        tag.Initialize(null, EngineIO.MemoryType.Input, DataType.Bit);
        _inputItems.Add(new IOItem(tag, socket));
    }

    public void AddOutputBitTagItem(GameObject tagItemPrefab, GameObject socketPrefab, out DWTagItemNG tag, out DWBitSocketNG socket)
    {
        socket = NGUITools.AddChild(gameObject, socketPrefab).AddComponent<DWBitSocketNG>();
        tag = NGUITools.AddChild(gameObject, tagItemPrefab).AddComponent<DWTagItemNG>();
        socket.Initialize(EngineIO.MemoryType.Output);
        tag.Initialize(null, EngineIO.MemoryType.Output, DataType.Bit);
        _outputItems.Add(new IOItem(tag, socket));
    }

    public void AddInputFloatTagItem(GameObject tagItemPrefab, GameObject socketPrefab, out DWTagItemNG tag, out DWFloatSocketNG socket)
    {
        socket = NGUITools.AddChild(gameObject, socketPrefab).AddComponent<DWFloatSocketNG>();
        tag = NGUITools.AddChild(gameObject, tagItemPrefab).AddComponent<DWTagItemNG>();
        socket.Initialize(EngineIO.MemoryType.Input);
        tag.Initialize(null, EngineIO.MemoryType.Input, DataType.Float);
        _inputItems.Add(new IOItem(tag, socket));
    }

    public void AddOutputFloatTagItem(GameObject tagItemPrefab, GameObject socketPrefab, out DWTagItemNG tag, out DWFloatSocketNG socket)
    {
        socket = NGUITools.AddChild(gameObject, socketPrefab).AddComponent<DWFloatSocketNG>();
        tag = NGUITools.AddChild(gameObject, tagItemPrefab).AddComponent<DWTagItemNG>();
        socket.Initialize(EngineIO.MemoryType.Output);
        tag.Initialize(null, EngineIO.MemoryType.Output, DataType.Float);
        _outputItems.Add(new IOItem(tag, socket));
    }

    public void AddInputIntTagItem(GameObject tagItemPrefab, GameObject socketPrefab, out DWTagItemNG tag, out DWIntSocketNG socket)
    {
        socket = NGUITools.AddChild(gameObject, socketPrefab).AddComponent<DWIntSocketNG>();
        tag = NGUITools.AddChild(gameObject, tagItemPrefab).AddComponent<DWTagItemNG>();
        socket.Initialize(EngineIO.MemoryType.Input);
        tag.Initialize(null, EngineIO.MemoryType.Input, DataType.Int);
        _inputItems.Add(new IOItem(tag, socket));
    }

    public void AddOutputIntTagItem(GameObject tagItemPrefab, GameObject socketPrefab, out DWTagItemNG tag, out DWIntSocketNG socket)
    {
        socket = NGUITools.AddChild(gameObject, socketPrefab).AddComponent<DWIntSocketNG>();
        tag = NGUITools.AddChild(gameObject, tagItemPrefab).AddComponent<DWTagItemNG>();
        socket.Initialize(EngineIO.MemoryType.Output);
        tag.Initialize(null, EngineIO.MemoryType.Output, DataType.Int);
        _outputItems.Add(new IOItem(tag, socket));
    }

    /// <summary>
    /// The numeric variants pair a DWNumericSocketNG with a tag initialized as DataType.Float.
    /// </summary>
    public void AddInputNumericTagItem(GameObject tagItemPrefab, GameObject socketPrefab, out DWTagItemNG tag, out DWNumericSocketNG socket)
    {
        socket = NGUITools.AddChild(gameObject, socketPrefab).AddComponent<DWNumericSocketNG>();
        tag = NGUITools.AddChild(gameObject, tagItemPrefab).AddComponent<DWTagItemNG>();
        socket.Initialize(EngineIO.MemoryType.Input);
        tag.Initialize(null, EngineIO.MemoryType.Input, DataType.Float);
        _inputItems.Add(new IOItem(tag, socket));
    }

    public void AddOutputNumericTagItem(GameObject tagItemPrefab, GameObject socketPrefab, out DWTagItemNG tag, out DWNumericSocketNG socket)
    {
        socket = NGUITools.AddChild(gameObject, socketPrefab).AddComponent<DWNumericSocketNG>();
        tag = NGUITools.AddChild(gameObject, tagItemPrefab).AddComponent<DWTagItemNG>();
        socket.Initialize(EngineIO.MemoryType.Output);
        tag.Initialize(null, EngineIO.MemoryType.Output, DataType.Float);
        _outputItems.Add(new IOItem(tag, socket));
    }


    /// <summary>
    /// The setter may run before Unity calls Awake, so it runs Awake itself; without a UIInput on
    /// DescriptionLabel, the value is dropped.
    /// </summary>
    public string Description
    {
        get
        {
            return _descriptionInput.value;
        }
        set
        {
            if (!awoke) Awake();
            if (!_descriptionInput) return;
            _descriptionInput.value = value;
        }
    }

    /// <summary>
    /// The socket's MainRect drives layout and culling; the tag is switched and destroyed along
    /// with it.
    /// </summary>
    private class IOItem
    {
        public DWTagItemNG tag;
        public DWSocketNG socket;

        public IOItem(DWTagItemNG tagItem, DWSocketNG socketItem)
        {
            tag = tagItem;
            socket = socketItem;
        }
    };
}
