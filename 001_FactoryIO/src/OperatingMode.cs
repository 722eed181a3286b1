using FactoryIO.Scripting;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Component behaviour that owns the GroupIOs of one machine mode and links them to the ComponentIO
/// on the same object.
/// </summary>
public abstract class OperatingMode : MonoBehaviour 
{
    public Transform anchor;        // a transform that determines the center of the area
    public string description;

    protected List<GroupIO> groupIOList = new List<GroupIO>();

    protected ContextMediator   mediator;
    private   Instructor        _instructor;
    protected Scene             scene;
    protected Encoder           encoder;        // pertains to the component.

    protected ComponentIO component;

    /// <summary>
    /// Needs an object tagged "Scripting" with ContextMediator, Scene and Instructor on it;
    /// otherwise this throws.
    /// </summary>
    protected virtual void Awake()
    {
        if (string.IsNullOrEmpty(description))
            description = "Default";
        component = GetComponent<ComponentIO>();

        // Get the context for the operating mode to use.
        GameObject contextObject = GameObject.FindWithTag("Scripting");

        mediator = contextObject.GetComponent<ContextMediator>();
        scene = contextObject.GetComponent<Scene>();
        _instructor =  contextObject.GetComponent<Instructor>();
        _instructor.OnPermissionsChanged += OnInstructorPermissionsChanged;

        DriverManager.Instance.IONamesChanged += OnIONamesChangedHandler;

        // Applies the current permissions to the groups right away instead of waiting for the
        // first change.
        OnInstructorPermissionsChanged(_instructor, false);
    }

    protected virtual void OnDestroy()
    {
        // Clear all possible memories
        ClearMemories();

        // Encoder groups are skipped in ClearMemories, so the encoder is switched off here
        // instead.
        if (encoder != null)
            encoder.IsEnabled = false;

        if (_instructor)
            _instructor.OnPermissionsChanged -= OnInstructorPermissionsChanged;

        // Unsubscribing keeps the long-lived manager from calling back into a destroyed component.
        if (DriverManager.Instance)
            DriverManager.Instance.IONamesChanged -= OnIONamesChangedHandler;
    }

    /// <summary>
    /// This is not called when components are restarted.
    /// The proper event is OnRestartComponent
    /// </summary>
    protected virtual void OnEnable()
    {
        // this happens when deserializing, when we first need to deserialize, we can't initialize
        // the GroupIO because there is no GPI yet.
        if (ToDeserializeNode == null)
        {
            // Groups only get memory when there is nothing waiting to be deserialized; otherwise
            // Deserialize sets them up.
            foreach (var groupIO in groupIOList)
            {
                // Encoder should be managed by EncoderComponentIO itself.
                if (groupIO != EncoderGroup)
                    groupIO.Initialize(component);
            }
        }
        else
        {
            Deserialize(ToDeserializeNode, ToDeserializeNodeVersion);
            // Cleared so that re-enabling later initializes the groups instead of loading the same
            // node again.
            ToDeserializeNode = null;
        }
    }

    protected virtual void OnDisable()
    {
        ClearMemories();
    }

    protected GroupIO CreateGroupIO(string description, Transform anchor)
    {
        GroupIO groupIO = new GroupIO(description, anchor);
        groupIOList.Add(groupIO);

        return groupIO;
    }

    protected GroupIO CreateGroupIO(string description, Transform anchor, PointIO point)
    {
        GroupIO groupIO = new GroupIO(description, anchor);
        groupIO.Add(point);
        groupIOList.Add(groupIO);

        return groupIO;
    }

    protected GroupIO CreateGroupIO(string description, Transform anchor, params PointIO[] points)
    {
        GroupIO groupIO = new GroupIO(description, anchor);
        foreach (var point in points)
            groupIO.Add(point);
        groupIOList.Add(groupIO);

        return groupIO;
    }

    protected void RemoveGroupIO(GroupIO groupIO)
    {
        // Contains makes removing a group that is not in the list a no-op.
        if (groupIOList.Contains(groupIO))
            groupIOList.Remove(groupIO);
    }

    protected virtual void OnIONamesChanged() { }

    public System.Xml.XmlNode ToDeserializeNode { get; set; }

    public System.Version ToDeserializeNodeVersion { get; set; }

    public List<GroupIO> GroupsIO => groupIOList;

    public Encoder Encoder => encoder;

    public virtual GroupIO EncoderGroup => null;

    public virtual void Serialize(XmlWriter writer)
    {
        writer.WriteStartElement("OperatingMode");
        writer.WriteAttributeString("Description", description);
        foreach (GroupIO groupIO in groupIOList)
            groupIO.Serialize(writer);
        writer.WriteEndElement();
    }

    /// <summary>
    /// We couldn't deserialize groups, because each require reference to the ComponentIO and
    /// the componentIO doesn't exist until the Grid is deserialized, so after the deserialization
    /// process calls onCreate, onAwake, setVariables (deserialization and post-deserialization, for groups)
    /// is performed.
    /// </summary>
    public virtual bool Deserialize(XmlNode node, System.Version version)
    {
        // Groups are matched by Description. Saved groups with no match are ignored, and every
        // group with a matching Description loads the same node.
        XmlNodeList groupNodes = node.SelectNodes("GroupIO");
        if (groupNodes == null)
            return false;
        int count = groupNodes.Count;
        for (int i = 0; i < count; ++i)
        {
            // Get the name of the Group
            string nameValue = groupNodes[i].Attributes["Description"].Value;

            // match that name and load it.
            foreach (var group in groupIOList)
            {
                if (group.Description == nameValue)
                {
                    group.Deserialize(groupNodes[i]);
                }
            }
        }
        return true;
    }

    private void OnInstructorPermissionsChanged(Instructor sender, bool onOpen)
    {
        foreach (var groupIO in groupIOList)
            groupIO.UpdateIOPermissions();
    }

    private void OnIONamesChangedHandler()
    {
        // Disabled modes have cleared memories, so name changes are ignored until they are enabled
        // again.
        if (!enabled)
            return;

        OnIONamesChanged();
    }
    public virtual void ClearMemories()
    {
        foreach (var groupIO in groupIOList)
        {
            // Encoder should be manage by EncoderComponentIO itself.
            if (groupIO != EncoderGroup)
                groupIO.Reset();
        }
    }
}
