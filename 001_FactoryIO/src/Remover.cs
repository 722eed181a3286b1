/*
 * Removes items that enter its volume. While Remove is on and the mode isn't Edit or paused, it
 * checks each body that was not inside on the previous frame. If the body's key matches a Used
 * choice, its materialized item and any child item are dematerialized. Two lists swap each frame
 * to track which bodies were already inside. The choices are limited to the edit context's prefab
 * list, all start as Used, and serialization stores only the used names.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using System;
using BulletSharp;
using Object = UnityEngine.Object;

public class Remover : ComponentIO
{
    public EmitterItems possibleItems;

    public float desmaterializeTime = 1.0f;
    public Color onColor = Color.red;
    public Color offColor = Color.gray;
    public Material desmaterializeMaterial;

    public Renderer emissiveRenderer;

    public GameObject edgesGo;
    public GameObject arrowGo;
    
    public bool Remove { get; set; }
    public ItemChoices Choices => _itemChoices;
    /// <summary>
    /// Returns the live list from EmitterRemoverContents.
    /// </summary>
    public List<BtRigidBody> Contents => _contents.DetectedRigidBodies;

    static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    /// <summary>
    /// A pair of buffers swapped each Update, so a body is judged only on the frame it first
    /// appears.
    /// </summary>
    private List<BtRigidBody> _bodiesInside = new List<BtRigidBody>();
    private List<BtRigidBody> _prevBodiesInside = new List<BtRigidBody>();

    private ItemChoices _itemChoices;
    private EmitterRemoverContents _contents;

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    protected override void Awake()
    {
        base.Awake();

        _contents = GetComponentInChildren<EmitterRemoverContents>();

        var prefabsList = mediator.GetComponent<EditContext>().prefabsList;
        // allowEmpty is false, so there is no "None" entry.
        _itemChoices = new ItemChoices(possibleItems, prefabsList, false);

        Common.SetEmissiveColor(emissiveRenderer, 0, Remove ? onColor : offColor);

        // Every choice starts as Used.
        ResetProperties();
    }

    protected override void ResetState()
    {
        base.ResetState();
        _bodiesInside.Clear();
        _prevBodiesInside.Clear();
        // Clears the detector so stale bodies don't survive a reset.
        _contents.Reset();

        Common.SetEmissiveColor(emissiveRenderer, 0, Remove ? onColor : offColor);
    }

    protected override void ResetProperties()
    {
        base.ResetProperties();
        foreach (var part in _itemChoices.Parts)
            part.Used = true;

        foreach (var bases in _itemChoices.Bases)
            bases.Used = true;
    }

    protected override void OnChangeToEdit()
    {
        ResetState();
    }

    void Update()
    {
        // The color is refreshed every frame, even in Edit or while paused.
        Common.SetEmissiveColor(emissiveRenderer, 0, Remove ? onColor : offColor);

        // The edges and arrow show in Edit or when the debug flag is set. SetActive is called only
        // on a change.
        var display = (mediator.Current == Contexts.Edit || scene.DebugEmitterRemover);
        if (edgesGo.activeSelf != display)
            edgesGo.SetActive(display);

        if (arrowGo.activeSelf != display)
            arrowGo.SetActive(display);

        if (scene.Paused || mediator.Current == Contexts.Edit)
            return;

        if (!Remove)
            return;
        
        // Collects this frame's bodies into the buffer that held the data from two frames ago.
        _bodiesInside.Clear();

        int i = 0;
        int c = _contents.DetectedRigidBodies.Count;
        while (i < c)
        {
            BtRigidBody body = _contents.DetectedRigidBodies[i];
            _bodiesInside.Add(body);

            // A body that stays inside is not rechecked. If Used changes while it sits there, it
            // is only removed after leaving and re-entering.
            if (!_prevBodiesInside.Contains(body) && ShouldRemoveItem(body))
            {
                var item = body.ParentVoxelObject.MaterializedItem;
                if (item != null && !item.DesMaterializing)
                    item.DesMaterialize(desmaterializeMaterial, desmaterializeTime);

                // A child voxel object's item, such as a part carried on a pallet, is removed
                // together with its parent.
                var child = body.ParentVoxelObject.ChildVoxelObject == null ? null : body.ParentVoxelObject.ChildVoxelObject.MaterializedItem;
                if (child != null && !child.DesMaterializing)
                    child.DesMaterialize(desmaterializeMaterial, desmaterializeTime);
            }

            i++;
        }

        // After the swap, this frame's list becomes the previous list.
        var aux = _bodiesInside;
        _bodiesInside = _prevBodiesInside;
        _prevBodiesInside = aux;
    }

    private bool ShouldRemoveItem(BtRigidBody body)
    {
        ComponentIO component = body.ParentVoxelObject.ComponentIO;
        string nameKey = component.nameKey;
        // Pallet Transportables are matched against bases, and everything else against parts, by
        // nameKey and Used.
        var choicesList = (component is Transportables && (component as Transportables).isPallet) ? _itemChoices.Bases : _itemChoices.Parts;
        foreach (var choice in choicesList)
            if (nameKey == choice.Key && choice.Used)
                return true;
        
        return false;
    }

    public override void Serialize(XmlWriter writer)
    {
        // Always first
        base.Serialize(writer);

        // The output is a Remover element holding Bases and Parts elements. Each used item's name
        // becomes an attribute with value True, and unused items are omitted.
        writer.WriteStartElement("Remover");
        
        writer.WriteStartElement("Bases");
        foreach (var bases in _itemChoices.Bases)
            if (bases.Used)
                writer.WriteAttributeString(bases.Name, bases.Used.ToString());

        writer.WriteEndElement();

        writer.WriteStartElement("Parts");
        foreach (var part in _itemChoices.Parts)
            if (part.Used)
                writer.WriteAttributeString(part.Name, part.Used.ToString());

        writer.WriteEndElement();

        writer.WriteEndElement();
    }

    public override void Deserialize(XmlNode node, Version version)
    {
        // Always first
        base.Deserialize(node, version);

        // Files older than 2.3.6 have no Remover element, so the choices keep their current Used
        // values.
        if (version < new Version(2,3,6))
            return;

        XmlNode machineInfoNode = node.SelectSingleNode("Remover");
        
        XmlNode deserNode = machineInfoNode.SelectSingleNode("Bases");
        foreach (var bases in _itemChoices.Bases)
        {
            // A missing attribute makes the item unused.
            XmlAttribute att = deserNode.Attributes[bases.Name];
            bases.Used = att != null && bool.Parse(att.Value);
        }

        deserNode = machineInfoNode.SelectSingleNode("Parts");
        foreach (var part in _itemChoices.Parts)
        {
            XmlAttribute att = deserNode.Attributes[part.Name];
            part.Used = att != null && bool.Parse(att.Value);
        }
    }
}
