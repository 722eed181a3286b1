/*
 * Spawns items at a fixed origin while the simulation runs: it picks a random base item, then a
 * random part, from the choices marked as used, and stacks the part above the base. Awake builds
 * the choice lists from the configured items and the edit context's prefab list. Entering run mode
 * copies the used choices into snapshot lists that Update draws from. Update checks the on/off
 * switch, pause, occupancy, count limit, scene item cap and a random interval before each
 * emission, and EmitSingle instantiates and materializes each item while raising the scene's item
 * count. Settings and used flags round-trip through XML and through EmitterProxy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;
// ReSharper disable NotAccessedField.Local

public class Emitter : ComponentIO
{
    public float materializeTime = 1;
    public EmitterItems possibleItems;
    public Color onColor = Color.green;
    public Color offColor = Color.gray;

    public Transform emitOrigin;
    public Material materializeMaterial;
    public Renderer emissiveRenderer;
    public GameObject edgesGo;
    public GameObject arrowGo;

    /// <summary>
    /// Child component; while its DetectedAny is true, Update holds emission back, and ResetState
    /// resets it.
    /// </summary>
    private EmitterRemoverContents _contents;
    private int _emitCount;
    /// <summary>
    /// Random delay between emissions and time of the last emission; a stamp of -1 means none has
    /// happened yet, so the first check compares Time.time with the interval minus 1.
    /// </summary>
    private float _emitTimeInterval = -1;
    private float _emitTimeStamp = -1;
    private float _minTimeToEmit;
    private float _maxTimeToEmit;

    /// <summary>
    /// Snapshots of the choices marked Used, taken by UpdateItemsInUse when run mode starts; Update
    /// picks from these, so Used changes made later take effect only after the next snapshot.
    /// </summary>
    private List<ItemChoice> _usedParts = new List<ItemChoice>();
    private List<ItemChoice> _usedBases = new List<ItemChoice>();
    /// <summary>
    /// Emission limit per run, kept in 0..99 by the UpTo setter; 0 means no limit.
    /// </summary>
    private int _upTo;
    
    private ItemChoices _itemChoices;

    /// <summary>
    /// Shared by every Emitter through the InstanceNumbers override rather than one sequence per
    /// object.
    /// </summary>
    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override NumberSequence InstanceNumbers
    {
        get { return s_instanceNumbers; }
    }

    #region Unity Methods

    protected override void Awake()
    {
        base.Awake();

        _contents = GetComponentInChildren<EmitterRemoverContents>();

        var prefabList = mediator.GetComponent<EditContext>().prefabsList;

        _itemChoices = new ItemChoices(possibleItems, prefabList, true);

        Common.SetEmissiveColor(emissiveRenderer,0,Emit ? onColor : offColor);

        ResetProperties();
    }

    protected override void ResetState()
    {
        base.ResetState();
        _emitCount = 0;
        _emitTimeStamp = -1;
        _contents.Reset();
        Common.SetEmissiveColor(emissiveRenderer,0, Emit ? onColor : offColor);
    }

    protected override void ResetProperties()
    {
        base.ResetProperties();

        foreach (var item in _itemChoices.Parts)
        {
            // Default selection: parts whose names start with "Box" plus "PalletizingBox", and
            // bases whose names contain "Pallet".
            item.Used = item.Name.StartsWith("Box") || item.Name == "PalletizingBox";
        }
        foreach (var item in _itemChoices.Bases)
        {
            item.Used = item.Name.Contains("Pallet");
        }

        // Fields are set directly, so the setters' clamping against the other bound's previous
        // value does not apply; the defaults give a 1 to 2 second interval and no count limit.
        _maxTimeToEmit = 2;
        _minTimeToEmit = 1f;
        _upTo = 0;
    }

    protected override void OnChangeToEdit()
    {
        ResetState();
   }

    protected override void OnChangeToRun()
    {
        UpdateItemsInUse();
        // The first interval is drawn here so Update has one before the first emission; the float
        // overload of Random.Range can return either end of the range.
        _emitTimeInterval = UnityEngine.Random.Range(MinTimeToEmit, MaxTimeToEmit);

    }

    public void UpdateItemsInUse()
    {
        _usedParts.Clear();
        foreach (var item in _itemChoices.Parts)
        {
            if (item.Used) _usedParts.Add(item);
        }
        _usedBases.Clear();
        foreach (var item in _itemChoices.Bases)
        {
            if (item.Used) _usedBases.Add(item);
        }
    }

    void Update()
    {
        Common.SetEmissiveColor(emissiveRenderer,0, Emit ? onColor : offColor);
        // Edges and arrow show only in edit mode or when the scene's emitter/remover debug flag is
        // on, and SetActive is called only when that changes.
        var showEdges = mediator.Current == Contexts.Edit || scene.DebugEmitterRemover;

        if (edgesGo.activeSelf != showEdges)
            edgesGo.SetActive(showEdges);

        if (arrowGo.activeSelf != showEdges)
            arrowGo.SetActive(showEdges);

        if (mediator.Current == Contexts.Edit) return;        
        
        // While paused or while contents are detected, the last-emission stamp moves forward by
        // the frame time, so blocked time does not count toward the interval. Example: stamp 10,
        // interval 1.5, blocked for 0.4 s gives stamp 10.4, so the next emission waits until 11.9.
        if (scene.Paused || _contents.DetectedAny)
        {
            _emitTimeStamp += Time.deltaTime;
            return;
        }

        // Switching Emit off restarts the count, so the UpTo limit applies afresh once it is
        // turned back on.
        if(!Emit) 
        {
            _emitCount = 0;
            _emitTimeStamp = -1;
            return; 
        }
        if (UpTo != 0 && _emitCount >= UpTo) return;
        
        // The scene-wide item cap and the random interval are both checked before anything is
        // spawned.
        if (scene.CurrentItemCount >= scene.MaxItemCount || Time.time < _emitTimeStamp + _emitTimeInterval) return;
        
        // A base is emitted first; if it spawned, the part is raised by one eighth of the base's
        // volume height, so a base with Volume.y 2 lifts the part by 0.25. If no base spawned, the
        // part starts at height 0.
        float baseHeight = 0f;
        if (_usedBases.Count > 0)
        {
            var baseItem = _usedBases[UnityEngine.Random.Range(0, _usedBases.Count)];
            if (EmitSingle(item: baseItem, emitDistance: 0.0f, randomPosition: false, randomRotation: false, isBase: true))
                baseHeight = baseItem.VO.Volume.y * 0.125f;

        }
        if (_usedParts.Count > 0)
        {
            var item = _usedParts[UnityEngine.Random.Range(0, _usedParts.Count)];
            EmitSingle(item: item, emitDistance: baseHeight, randomPosition: RandomPartPosition, randomRotation: RandomPartOrientation);
        }

        // The next interval, the stamp and the count advance once per cycle, whichever of the base
        // and part actually spawned.
        _emitTimeInterval = UnityEngine.Random.Range(MinTimeToEmit, MaxTimeToEmit);
        _emitTimeStamp = Time.time;
        _emitCount++;
    }

    /// <summary>
    /// Instantiates one item relative to emitOrigin and starts its materialize effect; returns
    /// false, spawning nothing, when the choice has no prefab.
    /// </summary>
    bool EmitSingle(ItemChoice item, float emitDistance, bool randomPosition, bool randomRotation, bool isBase = false)
    {
        if (item.GameObject == null) return false;
        // Integer Random.Range excludes its upper bound, so each offset is -1, 0 or 1. These give
        // sideways steps of 0.15 along emitOrigin.right and quarter turns about the local Y and Z
        // axes.
        var offsetPosition = randomPosition ? UnityEngine.Random.Range(-1, 2) : 0;
        var offsetRotationX = randomRotation ? UnityEngine.Random.Range(-1, 2) : 0;
        var offsetRotationZ = randomRotation ? UnityEngine.Random.Range(-1, 2) : 0;

        var position = offsetPosition*emitOrigin.right*0.15f;

        var angles = new Vector3(0, 90 * offsetRotationX, 90 * offsetRotationZ);
        var rotation = Quaternion.Euler(angles);

        // The volume is rotated by the origin's angles plus the random angles. Its vertical extent
        // is then halved, rounded, reduced by one and floored at 0, giving how many 0.125 steps
        // the item is lifted along emitOrigin.up on top of emitDistance. Example: an unrotated
        // Volume.y of 6 gives 3 - 1 = 2 steps, so 0.25 plus emitDistance.
        var height = Mathf.RoundToInt(Mathf.Abs((Quaternion.Euler(emitOrigin.rotation.eulerAngles + angles) * (Vector3) item.VO.Volume).y) * 0.5f) - 1;

        if (height < 0)
            height = 0;

        var depthPosition = height * 0.125f + emitDistance;
        position += depthPosition * (Vector3) emitOrigin.up;

        var instance = Instantiate(item.GameObject, emitOrigin.position + position, emitOrigin.rotation * rotation);

        var vo = instance.GetComponent<VoxelObject>();
        vo.SwitchToRun();
        // WasEmitted makes the item decrement scene.CurrentItemCount when destroyed, balancing the
        // increment at the end of this method.
        vo.MaterializedItem.WasEmitted = true;
        vo.MaterializedItem.Materialize(materializeMaterial, materializeTime);

        if (isBase)
        {
            // Base items that are Transportables are flagged as pallets.
            var transportable = vo.ComponentIO as Transportables;
            if (transportable != null) transportable.isPallet = true;
        }

        scene.CurrentItemCount++;
        return true;
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Emitting switch, read every frame by Update and shown as onColor or offColor.
    /// </summary>
    public bool Emit { get; set; }

    public ItemChoices Choices
    {
        get { return _itemChoices; }
    }

    public bool RandomPartPosition { get; set; }
    public bool RandomPartOrientation { get; set; }
    /// <summary>
    /// Each bound is clamped against the other and into 0.1..999: with max 2, setting min to 5
    /// stores 2, and setting min to 0 stores 0.1.
    /// </summary>
    public float MinTimeToEmit
    {
        get
        {
            return _minTimeToEmit;
        }
        set
        {
            _minTimeToEmit = Mathf.Clamp(Mathf.Min(value, _maxTimeToEmit), 0.1f, 999);
        }
    }

    public float MaxTimeToEmit
    {
        get
        {
            return _maxTimeToEmit;
        }
        set
        {
            _maxTimeToEmit = Mathf.Clamp(Mathf.Max(value, _minTimeToEmit), 0.1f, 999);
        }
    }

    public int UpTo
    {
        get
        {
            return _upTo;
        }
        // Values wrap around the 0..99 range: -1 becomes 99 and 100 becomes 0, which Update treats
        // as no limit.
        set
        {
            if (value < 0) value = 99; // wrap
            if (value > 99) value = 0;
            _upTo = value;
        }
    }

    #endregion
    #region Serialize/ Deserialize

    public override void Serialize(XmlWriter writer)
    {
        base.Serialize(writer);

        // Used choices are written as attributes named after the item, with the value True; unused
        // ones are left out, and Deserialize reads a missing attribute as unused.
        writer.WriteStartElement("Emitter");
        writer.WriteAttributeString("MinTimeToEmit", MinTimeToEmit.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("MaxTimeToEmit", MaxTimeToEmit.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("UpTo", UpTo.ToString());
        writer.WriteAttributeString("RandomPartPosition", RandomPartPosition.ToString());
        writer.WriteAttributeString("RandomPartOrientation", RandomPartOrientation.ToString());

        writer.WriteStartElement("Bases");
        foreach (var item in _itemChoices.Bases)
        {
            if (item.Used) writer.WriteAttributeString(item.Name, item.Used.ToString());
        }
        writer.WriteEndElement();
        writer.WriteStartElement("Parts");
        foreach (var item in _itemChoices.Parts)
        {
            if (item.Used) writer.WriteAttributeString(item.Name, item.Used.ToString());
        }
        writer.WriteEndElement();

        writer.WriteEndElement();
    }

    /// <summary>
    /// Position in these tables is the index used in pre-2.2.0 attribute names.
    /// </summary>
    static readonly string[] s_parts_Pre_2_2_0 =
    {
        "BoxS",
        "BoxM",
        "BoxL",
        "PalletizingBox",
        "RawMaterialBlue",
        "RawMaterialGreen",
        "ProductBaseBlue",
        "ProductBaseGreen",
        "ProductLidBlue",
        "ProductLidGreen",
        "StackableBox",
        "None"
    };

    static readonly string[] s_bases_Pre_2_2_0 =
    {
        "Pallet",
        "SquarePallet",
        "None"
    };
    
    public override void Deserialize(XmlNode node, Version version)
    {
        base.Deserialize(node, version);

        // Files older than 2.2.0 store choices by index and go through the legacy reader.
        if (version < new Version(2, 2, 0))
        {
            Deserialize_Pre_2_2_0(node,version);
            return;
        }

        var XMLEmitter = node.SelectSingleNode("Emitter");

        // Values are assigned straight to the fields, so the property setters' clamping and
        // wrapping are not applied to loaded values.
        _minTimeToEmit = XmlUtils.ParseFloat(XMLEmitter.Attributes["MinTimeToEmit"].Value);
        _maxTimeToEmit = XmlUtils.ParseFloat(XMLEmitter.Attributes["MaxTimeToEmit"].Value);
        _upTo = Int32.Parse(XMLEmitter.Attributes["UpTo"].Value);
        RandomPartPosition = Boolean.Parse(XMLEmitter.Attributes["RandomPartPosition"].Value);
        RandomPartOrientation = Boolean.Parse(XMLEmitter.Attributes["RandomPartOrientation"].Value);

        var basesAttributes = XMLEmitter.SelectSingleNode("Bases");
        // Every choice is overwritten, so items missing from the file end up unused rather than
        // keeping their defaults.
        foreach (var item in _itemChoices.Bases)
        {
            var itemAtt = basesAttributes.Attributes[item.Name];
            item.Used = itemAtt != null && bool.Parse(itemAtt.Value);
        }

        var partsAttributes = XMLEmitter.SelectSingleNode("Parts");

        foreach (var item in _itemChoices.Parts)
        {
            var itemAtt = partsAttributes.Attributes[item.Name];
            item.Used = itemAtt != null && bool.Parse(itemAtt.Value);
        }
    }

    public void Deserialize_Pre_2_2_0(XmlNode node, Version version)
    {
        var XMLEmitter = node.SelectSingleNode("Emitter");

        _minTimeToEmit = XmlUtils.ParseFloat(XMLEmitter.Attributes["MinTimeToEmit"].Value);
        _maxTimeToEmit = XmlUtils.ParseFloat(XMLEmitter.Attributes["MaxTimeToEmit"].Value);
        _upTo = Int32.Parse(XMLEmitter.Attributes["UpTo"].Value);
        RandomPartPosition = Boolean.Parse(XMLEmitter.Attributes["RandomPartPosition"].Value);
        RandomPartOrientation = Boolean.Parse(XMLEmitter.Attributes["RandomPartOrientation"].Value);

        var basesAttributes = XMLEmitter.SelectSingleNode("Bases");

        // Legacy attributes are named B0, B1… and P0, P1…; the index selects a name in the tables
        // above. Only choices with that name change, and the others keep their current Used value.
        for (var i = 0; i < s_bases_Pre_2_2_0.Length; i++)
        {
            var itemAtt = basesAttributes.Attributes["B" + i];
            if (itemAtt == null) continue;
            foreach (var item in _itemChoices.Bases)
            {
                if (item.Name == s_bases_Pre_2_2_0[i])
                    item.Used = bool.Parse(itemAtt.Value);
            }
        }

        var partsAttributes = XMLEmitter.SelectSingleNode("Parts");

        for (var i = 0; i < s_parts_Pre_2_2_0.Length; i++)
        {
            var itemAtt = partsAttributes.Attributes["P" + i];
            if (itemAtt == null) continue;
            foreach (var item in _itemChoices.Parts)
            {
                if (item.Name == s_parts_Pre_2_2_0[i])
                    item.Used = bool.Parse(itemAtt.Value);
            }
        }

    }

    #endregion
  
    public override ComponentIOProxy GetProxy()
    {
        return new EmitterProxy(this);
    }
}

/// <summary>
/// Copies an emitter's settings and per-choice Used flags so that LoadProxy can later write them
/// back.
/// </summary>
public class EmitterProxy : ComponentIOProxy
{
    public EmitterProxy(Emitter emitter) : base(emitter)
    {
        RandomPartPosition = emitter.RandomPartPosition;
        RandomPartOrientation = emitter.RandomPartOrientation;
        MinTimeToEmit = emitter.MinTimeToEmit;
        MaxTimeToEmit = emitter.MaxTimeToEmit;
        UpTo = emitter.UpTo;

        // Flags are stored by position, so LoadProxy relies on the choice lists keeping the same
        // order and having no more entries than these arrays.
        BaseItemUsedList = new bool[emitter.Choices.Bases.Count];
        for (int i = 0; i < emitter.Choices.Bases.Count; i++)
        {
            BaseItemUsedList[i] = emitter.Choices.Bases[i].Used;
        }
        PartsItemUsedList = new bool[emitter.Choices.Parts.Count];
        for (int i = 0; i < emitter.Choices.Parts.Count; i++)
        {
            PartsItemUsedList[i] = emitter.Choices.Parts[i].Used;
        }
    }

    public override void LoadProxy(ComponentIO componentIO)
    {
        base.LoadProxy(componentIO);

        var emitter = (Emitter) componentIO;
        
        emitter.RandomPartPosition = RandomPartPosition;
        emitter.RandomPartOrientation = RandomPartOrientation;
        // MinTimeToEmit is set again after MaxTimeToEmit because each setter clamps against the
        // other's current value. Example: emitter at 1..2, proxy 5..8: the first set gives min 2,
        // max becomes 8, and the second set gives min 5.
        emitter.MinTimeToEmit = MinTimeToEmit;
        emitter.MaxTimeToEmit = MaxTimeToEmit;
        emitter.MinTimeToEmit = MinTimeToEmit;
        emitter.UpTo = UpTo;

        for (int i = 0; i < emitter.Choices.Bases.Count; i++)
        {
            emitter.Choices.Bases[i].Used = BaseItemUsedList[i];
        }
        for (int i = 0; i < emitter.Choices.Parts.Count; i++)
        {
            emitter.Choices.Parts[i].Used = PartsItemUsedList[i];
        }
    }
    
    #region UI Properties

    public bool RandomPartPosition { get; protected set; }
    public bool RandomPartOrientation { get; protected set; }
    public float MinTimeToEmit { get; protected set; }
    public float MaxTimeToEmit { get; protected set; }
    public int UpTo { get; protected set; }

    public bool[] BaseItemUsedList { get; protected set; }
    public bool[] PartsItemUsedList { get; protected set; }

    #endregion
}
