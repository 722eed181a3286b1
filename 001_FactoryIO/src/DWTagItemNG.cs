/*
 * Shows one driver I/O point as a draggable tag with a type icon, a name label, a tooltip and a
 * warning badge for forced values or circuit failures. Initialize or ChangeIO bind a point;
 * ConfigVisuals then picks the icon and label anchor, and UpdateMemory fills the label and
 * tooltip. Every frame, Update recolors the icon from the live value and refreshes the warning.
 * The drag handlers copy a tag onto a docked slot of matching memory and data type, which can swap
 * points between docked slots or clear a docked slot that is dragged away. When driver names
 * change, the tag is unbound if its point is no longer listed.
 */
using System;
using EngineIO;
using FactoryIO.Scripting;
using UnityEngine;
using Input = UnityEngine.Input;

public class DWTagItemNG : MonoBehaviour
{
    /// <summary>
    /// Raised by ChangeIO only after the new point is bound and the visuals and label have been
    /// refreshed.
    /// </summary>
    public Action<DWTagItemNG> IOChanged;

    /// <summary>
    /// Marks a tag that sits in a slot rather than a free copy; only docked tags accept drops, and
    /// a docked source is cleared or swapped when its copy is dropped.
    /// </summary>
    public bool docked = false;

    private static readonly Color OnColor = Color.white;
    private static readonly Color OffColor = new Color(0.39215687f, 0.39215687f, 0.39215687f);

    private string _iconSpriteName;
    private UILabel _label;
    private UISprite _frame;
    private UIButton _button;
    private TooltipTriggerNG _tooltipTrigger;
    private UISprite _warningSprite;

    /// <summary>
    /// Set only on a drag copy and points at the tag it was copied from, so the drop handlers can
    /// reset and update that source.
    /// </summary>
    private DWTagItemNG _sourceTagItem;
    /// <summary>
    /// True on a source tag while a copy of it is being dragged, which stops OnDragOver and
    /// OnDragOut from toggling its own highlight frame.
    /// </summary>
    private bool _beingCloned = false;
    private bool _awoke = false;
    private MemoryType _memoryType;
    private PointIO.DataType _dataType;
    private UIRect.AnchorPoint _labelAnchor;
    private string _tooltipMessage = String.Empty;
    private string _warningTooltipMessage = String.Empty;
    private string _cachedWarningSpriteName = String.Empty;
    /// <summary>
    /// -1 for inputs, whose label is anchored on its right side, and +1 for outputs, anchored on
    /// the left, so the label offset has the right sign for each side.
    /// </summary>
    private int _anchorSign = 1;
    private FactoryIO.Scripting.Instructor _instructor;
    private PointIO _pointIO;

    public PointIO PointIO {
        get => _pointIO;
        // Setting the point forces a warning refresh, so the badge and label offset match the new
        // point at once.
        set
        {
            _pointIO = value;
            UpdateWarning(true);
        }
    }
    public int Index { get; set; }
    public UISprite ItemSprite { get; private set; }
    public UISprite Icon { get; private set; }
    /// <summary>
    /// Guarded by _awoke because Initialize and UpdateMemory may call it before Unity does; any
    /// later call returns early. Setting PointIO to null at the end hides the warning badge.
    /// </summary>
    protected void Awake()
    {
        if (_awoke)
            return;
        _label = transform.Find("Label").GetComponent<UILabel>();
        Icon = transform.Find("Icon").GetComponent<UISprite>();
        _frame = transform.Find("Frame").GetComponent<UISprite>();
        _tooltipTrigger = GetComponent<TooltipTriggerNG>();
        ItemSprite = GetComponent<UISprite>();
        _button = GetComponent<UIButton>();
        _instructor = GameObject.FindWithTag("Scripting").GetComponent<FactoryIO.Scripting.Instructor>();
        var warningTransform = transform.Find("Warning");
        _warningSprite = warningTransform.GetComponent<UISprite>();
        DriverManager.Instance.IONamesChanged += OnIONamesChanged;
        PointIO = null;
        _awoke = true;
    }

    private void Update()
    {
        Icon.color = PointIOIsSet() ? OnColor : OffColor;
        UpdateWarning();
    }

    void OnTooltip(bool show)
    {
        string tooltipText = null;

        // The warning line is appended only under a non-empty main message; otherwise null is
        // passed, so the tooltip shows no text.
        if (show && !String.IsNullOrEmpty(_tooltipMessage))
        {
            tooltipText = _tooltipMessage;
            if (!String.IsNullOrEmpty(_warningTooltipMessage))
            {
                tooltipText += "\n" + _warningTooltipMessage;
            }
        }

        UITooltip.ShowText(tooltipText);
    }

    private void OnDestroy()
    {
        DriverManager.Instance.IONamesChanged -= OnIONamesChanged;
    }

    /// <summary>
    /// Picks the badge by priority: a forced value comes before failures, and a short circuit
    /// before an open circuit. Failures show only when the instructor does not hide them. The
    /// sprite and anchors change only when the chosen name differs from the cached one or dontSkip
    /// is set, so the per-frame call from Update does little work.
    /// </summary>
    private void UpdateWarning(bool dontSkip = false)
    {
        var newSpriteName = String.Empty;
        _warningTooltipMessage = String.Empty;
        if (PointIO != null)
        {
            if (PointIO.UseForcedValue)
            {
                newSpriteName = "icon_attention";
                _warningTooltipMessage = string.Format("{0} ({1})", Localization.Get("$QUICKTAG_FORCED"), PointIO.ForcedValueObject);
            }
            else if (!_instructor.HideFailures)
            {
                if (PointIO.ShortCircuit)
                {
                    newSpriteName = "floatingtag_shortcircuit";
                    _warningTooltipMessage = Localization.Get("$TT_Tag_Failure_SC");
                }
                else if (PointIO.OpenCircuit)
                {
                    newSpriteName = "floatingtag_opencircuit";
                    _warningTooltipMessage = Localization.Get("$TT_Tag_Failure_OC");
                }
            }
        }

        if (dontSkip || _cachedWarningSpriteName != newSpriteName)
        {
            _cachedWarningSpriteName = newSpriteName;

            bool warningShow = !String.IsNullOrEmpty(newSpriteName);
            if (_labelAnchor != null)
            {
                // Example: an input with a warning gets -1 * 32 = -32 on its right anchor, and -10
                // with no warning; outputs get +32 or +10 on the left anchor.
                _labelAnchor.absolute = _anchorSign * (warningShow ? 32 : 10);
                _label.UpdateAnchors();
            }

            if (_warningSprite != null)
            {
                _warningSprite.spriteName = newSpriteName;
                _warningSprite.gameObject.SetActive(warningShow);
            }
        }
    }

    /// <summary>
    /// With no point bound it returns true, so an empty tag keeps the on color.
    /// </summary>
    private bool PointIOIsSet()
    {
        if (PointIO == null)
            return true;

        switch (PointIO.Type)
        {  
            case global::PointIO.DataType.Bit:
                return ((BitIO)PointIO).Value;
            case global::PointIO.DataType.Float:
                // Any non-zero float counts as set: 0.5 gives true and 0 gives false.
                return ((FloatIO)PointIO).Value != 0f;
            case global::PointIO.DataType.Int:
                return ((IntIO)PointIO).Value != 0;
            default:
                return false;
        }    
    }

    /// <summary>
    /// Returns with nothing changed when no point is bound, so the icon name and anchor keep their
    /// earlier values.
    /// </summary>
    private void ConfigVisuals()
    {
        if (PointIO == null)
            return;

        switch (PointIO.Type)
        {
            case global::PointIO.DataType.Bit:
                _iconSpriteName = "dwtag_bit";
                    break;
            case global::PointIO.DataType.Float:
                _iconSpriteName = "dwtag_float";
                break;
            case global::PointIO.DataType.Int:
                _iconSpriteName = "dwtag_int";
                break;
        }

        // The anchor must be chosen before UpdateWarning(true) below, because that call offsets
        // the label through it.
        switch (PointIO.MemoryType)
        {
            case EngineIO.MemoryType.Input: 
                _labelAnchor = _label.rightAnchor;
                _anchorSign = -1;
                break;
            case EngineIO.MemoryType.Output:
                _labelAnchor = _label.leftAnchor;
                _anchorSign = 1;
                break;
        }

        UpdateWarning(true);
    }

    private DWTagItemNG GetCompatibleItem(GameObject go)
    {
        var t = go.GetComponent<DWTagItemNG>();
        // Compatible means the same memory type and at least one shared data-type flag bit;
        // otherwise null is returned.
        return t && t._memoryType == this._memoryType && (t._dataType & this._dataType) != 0 ? t : null;
    }

    private void OnIONamesChanged()
    {
        if (PointIO == null)
            return;
        // The point is looked up again by key; if the driver no longer has it, the tag is unbound,
        // which also raises IOChanged.
        if (DriverManager.Instance.GetPointIO(PointIO.Key) == null) {
            ChangeIO(null);
        }
    }

    /// <summary>
    /// May run before Unity's Awake, so it wakes the component first; the point is assigned before
    /// ConfigVisuals and UpdateMemory read it.
    /// </summary>
    public void Initialize(PointIO pointIO, MemoryType memoryType, PointIO.DataType dataType)
    {
        if (!_awoke)
            Awake();
        PointIO = pointIO;
        _memoryType = memoryType;
        _dataType = dataType;
        ConfigVisuals();
        UpdateMemory();
    }

    /// <summary>
    /// Called on the drag copy so that it carries the source's point and type filters, links back
    /// to the source and is not docked.
    /// </summary>
    private void Cloning(DWTagItemNG sourceTagItem)
    {
        _sourceTagItem = sourceTagItem;
        PointIO = sourceTagItem.PointIO;
        _memoryType = sourceTagItem._memoryType;
        _dataType = sourceTagItem._dataType;
        docked = false;
    }

    public void ChangeIO(PointIO pointIO)
    {
        PointIO = pointIO;
        // Clearing the cache makes the next UpdateWarning redraw even when the badge name stays
        // the same.
        _cachedWarningSpriteName = null;
        ConfigVisuals();
        UpdateMemory();
        IOChanged?.Invoke(this);
    }

    public void UpdateMemory()
    {
        if (!_awoke)
            Awake();
        if (!_label || !Icon) return;
        Icon.spriteName = _iconSpriteName;
        if (PointIO != null)
        {
            _label.gameObject.SetActive(true);
            Icon.gameObject.SetActive(true);
            if (string.IsNullOrEmpty(PointIO.Name))
            {
                // An empty name is written back into the shared point as the localized no-name
                // text, so later readers of the point see it too.
                PointIO.Name = Localization.Get("$C_NONAME");
            }

            _label.text = PointIO.HasName ? PointIO.Name : Localization.Get("$C_NONAME");
        }
        else
        {
            _label.text = Localization.Get("$DW_DriverMemoryItem_None");
            _label.gameObject.SetActive(false);
            Icon.gameObject.SetActive(false);
        }
        _tooltipMessage = _label.text;
        // Float points add their range to the tooltip; a range of 0 to 10 gives "Name [0V : 10V]".
        FloatIO i = PointIO as FloatIO;
        if(i != null)
        {
            _tooltipMessage += string.Format(" [{0}V : {1}V]", i.MinValue, i.MaxValue);
        }
       
        transform.name = _label.text;;
    }

    /// <summary>
    /// Only a left-button drag makes a copy. The copy links back here through Cloning, loses its
    /// anchors and is moved under the dragged-tags panel, while this tag shows its frame as the
    /// copy moves.
    /// </summary>
    private void OnDragStart()
    {
        if (!Input.GetMouseButton(0))
            return;
        var item = GetComponent<UIDragDropItem>();
        if (item != null && item.ClonedGO != null)
        {
            item.ClonedGO.GetComponent<DWTagItemNG>().Cloning(this);
            item.ClonedGO.GetComponent<UIWidget>().SetAnchor((Transform) null);
            item.ClonedGO.transform.parent = GameObject.Find("DriverWindow").transform.Find(
                "Background/DraggedTagsPanel");
        }
        _frame.gameObject.SetActive(true);
        _beingCloned = true;
    }

    /// <summary>
    /// Runs on the drag copy. It hides its source's frame and, if the source was docked, clears it,
    /// so dragging a tag out of a slot empties that slot.
    /// </summary>
    private void OnDragEnd()
    {
        if (!_sourceTagItem)
            return;
        _sourceTagItem._beingCloned = false;
        _sourceTagItem._frame.gameObject.SetActive(false);

        if (!_sourceTagItem.docked)
            return;

        _sourceTagItem.ChangeIO(null);
    }

    /// <summary>
    /// Runs on a docked target when a compatible copy is dropped on it. A docked source takes this
    /// target's point, which makes the drop a swap, and the target takes the copy's point.
    /// </summary>
    private void OnDragOverEnd(GameObject go)
    {
        var tagItem = GetCompatibleItem(go);
        if (!docked || !tagItem) return;

        if(tagItem._sourceTagItem == null)
            return;

        // Re set the source item frame
        tagItem._sourceTagItem._frame.gameObject.SetActive(false);
        tagItem._sourceTagItem._beingCloned = false;

        if (tagItem._sourceTagItem.docked)
            tagItem._sourceTagItem.ChangeIO(PointIO);
        
        ChangeIO(tagItem.PointIO);
        // With the link cleared, the copy's OnDragEnd returns early if it runs after this, so the
        // source that was swapped is not then cleared.
        tagItem._sourceTagItem = null;
    }

    private void OnDragOver(GameObject go)
    {
        var tagItem = GetCompatibleItem(go);
        if (!docked || !tagItem || _beingCloned) return;

        _frame.gameObject.SetActive(true);
    }

    private void OnDragOut(GameObject go)
    {
        // Unlike OnDragOver, this checks for any tag item, not compatibility, before hiding the
        // frame.
        var tagItem = go.GetComponent<DWTagItemNG>();
        if (!docked || !tagItem || _beingCloned) return;
            _frame.gameObject.SetActive(false);
    }
}
