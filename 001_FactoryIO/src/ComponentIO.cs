using System;
using System.Linq;
using System.Xml;
using FactoryIO.Scripting;
using UnityEngine;

/// <summary>
/// Base of every part. It numbers the part among the parts of its kind, keeps exactly one of the part's operating
/// modes (the OperatingMode components on the same object) enabled, hands the part the switches between edit and
/// run and the scene resets, and saves and loads the part's settings and its current mode's points.
/// </summary>
public abstract class ComponentIO : MonoBehaviour
{
    public string nameKey;
    public string tooltipKey;
    public ComponentType ComponentType;

    protected ContextMediator mediator;
    protected Scene scene;
    protected OperatingMode[] operatingModes = new OperatingMode[0];

    private int _instanceNumber;
    private bool _hasBeenInRun;
    private VoxelObject _voxelObject;
    private ColorChoice _colorChoice;

    /// <summary>
    /// Raised after a mode is set, also when the current one is set again; not when the part is left with no mode.
    /// </summary>
    public event Action<ComponentIO> OperatingModeChanged;

    /// <summary>
    /// The numbers shared by the parts of this kind; null for parts that are not numbered.
    /// </summary>
    protected abstract NumberSequence InstanceNumbers { get; }

    /// <summary>
    /// 0 for parts that are not numbered. Taken on first use, so a mode that awakes before the part already gets
    /// the part's number.
    /// </summary>
    public int InstanceNumber
    {
        get
        {
            if (_instanceNumber == 0 && InstanceNumbers != null)
                _instanceNumber = InstanceNumbers.Take();
            return _instanceNumber;
        }
    }

    public OperatingMode[] OperatingModes => operatingModes;

    /// <summary>
    /// Index into OperatingModes of the enabled mode; -1 when none is.
    /// </summary>
    public int CurrentOperatingMode { get; private set; } = -1;

    public VoxelObject VoxelObject => _voxelObject != null ? _voxelObject : (_voxelObject = GetComponent<VoxelObject>());

    /// <summary>
    /// Null for parts that come in one colour.
    /// </summary>
    public ColorChoice ColorChoice => _colorChoice != null ? _colorChoice : (_colorChoice = GetComponent<ColorChoice>());

    /// <summary>
    /// Needs the object tagged "Scripting" with ContextMediator and Scene on it. The modes must be on the object
    /// already (as in a prefab); the first enabled one becomes the current mode and the others are disabled.
    /// </summary>
    protected virtual void Awake()
    {
        GameObject contextObject = GameObject.FindWithTag("Scripting");
        mediator = contextObject.GetComponent<ContextMediator>();
        scene = contextObject.GetComponent<Scene>();

        mediator.SwitchedToRun += OnSwitchedToRun;
        mediator.SwitchedToEdit += OnSwitchedToEdit;
        scene.OnSceneReset += OnSceneReset;

        // A part made while the scene runs (an emitted or produced item) is in Run from the start.
        _hasBeenInRun = mediator.Current == Contexts.Run;

        _ = InstanceNumber;

        operatingModes = GetComponents<OperatingMode>();
        int current = Array.FindIndex(operatingModes, mode => mode.enabled);
        if (current < 0 && operatingModes.Length > 0)
            current = 0;
        for (int i = 0; i < operatingModes.Length; i++)
        {
            if (i != current)
                operatingModes[i].enabled = false;
        }
        CurrentOperatingMode = current;
        if (current >= 0)
            operatingModes[current].enabled = true;
    }

    protected virtual void OnDestroy()
    {
        if (mediator)
        {
            mediator.SwitchedToRun -= OnSwitchedToRun;
            mediator.SwitchedToEdit -= OnSwitchedToEdit;
        }
        if (scene)
            scene.OnSceneReset -= OnSceneReset;

        if (_instanceNumber != 0)
        {
            InstanceNumbers?.Return(_instanceNumber);
            _instanceNumber = 0;
        }
    }

    protected virtual void OnChangeToRun() { }

    protected virtual void OnChangeToEdit() { }

    protected virtual void ResetState() { }

    protected virtual void ResetProperties() { }

    /// <summary>
    /// Parts take their run-start snapshots in OnChangeToRun, so a part that has never been in Run gets no edit
    /// switch (the mediator raises one at start-up) and no reset.
    /// </summary>
    private void OnSwitchedToRun(ContextMediator sender)
    {
        _hasBeenInRun = true;
        OnChangeToRun();
    }

    private void OnSwitchedToEdit(ContextMediator sender)
    {
        if (_hasBeenInRun)
            OnChangeToEdit();
    }

    private void OnSceneReset(Scene sender)
    {
        if (_hasBeenInRun)
            ResetState();
    }

    /// <summary>
    /// Enables the mode at index and disables the others; -1 disables them all. A mode's points get memories when
    /// it is enabled and give them back when it is disabled; setting the current mode again keeps them.
    /// </summary>
    public void SetOperatingMode(int index)
    {
        for (int i = 0; i < operatingModes.Length; i++)
        {
            if (i != index)
                operatingModes[i].enabled = false;
        }

        CurrentOperatingMode = index;
        if (index < 0)
            return;

        operatingModes[index].enabled = true;
        OperatingModeChanged?.Invoke(this);
    }

    public string[] GetOperatingModesDescription()
    {
        return operatingModes.Select(mode => mode.description).ToArray();
    }

    /// <summary>
    /// Gives back the memories of every mode's points at once, before the part is destroyed at the end of the frame.
    /// </summary>
    public void ResetMemories()
    {
        foreach (OperatingMode mode in operatingModes)
            mode.ClearMemories();
    }

    public virtual ComponentIOProxy GetProxy()
    {
        return new ComponentIOProxy(this);
    }

    /// <summary>
    /// Writes, inside the part's Object element, a ComponentIO element (the current mode and the colour) followed
    /// by the current mode's OperatingMode element; a part adds its own elements after them.
    /// </summary>
    public virtual void Serialize(XmlWriter writer)
    {
        writer.WriteStartElement("ComponentIO");
        writer.WriteAttributeString("CurrentOperatingMode", CurrentOperatingMode.ToString());
        if (ColorChoice != null)
            writer.WriteAttributeString("Color", ColorChoice.ChoiceIndex.ToString());
        writer.WriteEndElement();

        if (CurrentOperatingMode >= 0)
            operatingModes[CurrentOperatingMode].Serialize(writer);
    }

    /// <summary>
    /// Reads what Serialize wrote from the part's Object element. The saved mode is enabled afresh with the saved
    /// OperatingMode element handed to it, so that it loads its points from there instead of taking free memories.
    /// </summary>
    public virtual void Deserialize(XmlNode objectNode, Version version)
    {
        XmlNode componentNode = objectNode.SelectSingleNode("ComponentIO");
        if (componentNode == null)
            return;

        XmlAttribute color = componentNode.Attributes["Color"];
        if (color != null && ColorChoice != null)
            ColorChoice.ChoiceIndex = int.Parse(color.Value);

        int index = int.Parse(componentNode.Attributes["CurrentOperatingMode"].Value);
        SetOperatingMode(-1);
        if (index < 0)
            return;

        OperatingMode mode = operatingModes[index];
        mode.ToDeserializeNode = objectNode.SelectSingleNode("OperatingMode");
        mode.ToDeserializeNodeVersion = version;
        SetOperatingMode(index);
    }
}
