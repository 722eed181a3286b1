/*
 * Builds floating 3D tags for a component's I/O points, with one tag per point, grouped under each
 * GroupIO's anchor. Awake wires it to the scripting UI, the quick-tags table and the component's
 * ComponentIO. Start builds tags for the current operating mode, and every mode change tears all
 * tags down and rebuilds them. UI visibility toggles show or hide sensor and actuator tags and
 * restack the visible ones, and selecting a quick tag highlights the matching 3D tags.
 */
using UnityEngine;
using System.Collections.Generic;
using FactoryIO.Scripting;

public class GroupIO3DManager : MonoBehaviour
{
    #region Unity

    private void Awake()
    {
        // Objects tagged "Scripting" and "UiBase" must exist when Awake runs, or these lookups
        // throw.
        _ui = GameObject.FindWithTag("Scripting").GetComponent<UI>();
        _ui.GroupIOVisibilityChanged += OnVisibilityChanged;
        _ui.AddAllQuickTagFired += OnAddAllQuickTags;

        Transform baseRoot = GameObject.FindWithTag("UiBase").transform;
        _quickTagsTable = baseRoot.Find("QuickTagsTable").GetComponent<QuickTagsTableNG>();
        _quickTagsRadioGroup = _quickTagsTable.RadioGroup;
        _quickTagsRadioGroup.OnSelectedToggleChanged += OnQuickTagsTableChanged;
        _componentIO = GetComponent<ComponentIO>();
        _componentIO.OperatingModeChanged += OnOperatingModeChanged;
    }

    private void Start()
    {
        // Start runs after every Awake, so the initial build can reuse the mode-change handler.
        OnOperatingModeChanged(_componentIO);
    }

    private void OnDestroy()
    {
        _ui.GroupIOVisibilityChanged -= OnVisibilityChanged;
        _ui.AddAllQuickTagFired -= OnAddAllQuickTags;

        _quickTagsRadioGroup.OnSelectedToggleChanged -= OnQuickTagsTableChanged;
        _componentIO.OperatingModeChanged -= OnOperatingModeChanged;
        // Only the table entries are removed here; the tag objects are not destroyed.
        foreach (TagGroup tu in _tagGroups)
        {
            _quickTagsTable.RemoveGroupIO(tu.Group);
        }
    }
    #endregion

    private void OnOperatingModeChanged(ComponentIO componentIO)
    {
        //Remove old tags
        foreach (TagGroup tu in _tagGroups)
        {
            // Old anchors are disabled and their tags destroyed before the list is cleared, so no
            // tag from a previous mode stays on screen or in the table.
            tu.Anchor.enabled = false;
            _quickTagsTable.RemoveGroupIO(tu.Group);
            foreach (Tag3D tag in tu.Tags)
            {
                Destroy(tag.gameObject);
            }
        }

        _tagGroups.Clear();
        //Add new tags
        foreach (GroupIO groupIO in
            componentIO.OperatingModes[componentIO.CurrentOperatingMode].GroupsIO)
        {
            Tag3DAnchor tag3DAnchor = groupIO.Anchor.GetComponent<Tag3DAnchor>();
            tag3DAnchor.Clear();

            var tagGroup = new TagGroup
            {
                Group = groupIO,
                Anchor = tag3DAnchor,
                Tags = new List<Tag3D>()
            };
            _tagGroups.Add(tagGroup);
            // The anchor gets the same list instance, so tags added by CreateTags below reach it
            // without another assignment.
            tag3DAnchor.Tags = tagGroup.Tags;

            // This creation order (binary, analogue and integer inputs, then the same for outputs)
            // is the order in which OnVisibilityChanged stacks tags along local y.
            CreateTags(tagGroup, tag3DAnchor.GroupTransform, tag3DAnchor.tagPrefab, groupIO.BinaryInputs);
            CreateTags(tagGroup, tag3DAnchor.GroupTransform, tag3DAnchor.tagPrefab, groupIO.AnalogueInputs);
            CreateTags(tagGroup, tag3DAnchor.GroupTransform, tag3DAnchor.tagPrefab, groupIO.IntegerInputs);
            CreateTags(tagGroup, tag3DAnchor.GroupTransform, tag3DAnchor.tagPrefab, groupIO.BinaryOutputs);
            CreateTags(tagGroup, tag3DAnchor.GroupTransform, tag3DAnchor.tagPrefab, groupIO.AnalogueOutputs);
            CreateTags(tagGroup, tag3DAnchor.GroupTransform, tag3DAnchor.tagPrefab, groupIO.IntegerOutputs);

            // An anchor with no points stays disabled; otherwise its Update runs once right away
            // instead of waiting for the next frame.
            tag3DAnchor.enabled = tag3DAnchor.Tags != null && tag3DAnchor.Tags.Count > 0;
            if (tag3DAnchor.enabled)
            {
                tag3DAnchor.Update();
            }
        }

        // New tags all start active, so visibility and layout are applied here before they are
        // shown.
        OnVisibilityChanged();
    }

    private void CreateTags<T>(TagGroup tg, Transform t, Tag3D prefab, List<T> points)
        where T : PointIO
    {
        foreach (T point in points)
        {
            Tag3D tag = Instantiate(prefab);
            tag.transform.SetParent(t);
            tag.transform.localPosition = Vector3.zero;
            tag.transform.localRotation = Quaternion.identity;
            tag.transform.localScale = Vector3.one;
            tag.PointIO = point;
            tg.Tags.Add(tag);
        }
    }

    private void OnVisibilityChanged()
    {
        foreach (TagGroup tu in _tagGroups)
        {
            // Layout restarts at zero for each group. Visible tags take successive slots
            // tagPadding.y apart and hidden ones take none. With a padding of 0.2 and the second
            // of three tags hidden, the first tag sits at 0 and the third at 0.2.
            float y = 0;

            foreach (Tag3D tag in tu.Tags)
            {
                switch (tag.PointIO.MemoryType)
                {
                    case EngineIO.MemoryType.Input:
                        tag.gameObject.SetActive(_ui.SensorTagsVisible);
                        break;
                    case EngineIO.MemoryType.Output:
                        tag.gameObject.SetActive(_ui.ActuatorTagsVisible);
                        break;
                    default:
                        tag.gameObject.SetActive(false);
                        break;
                }

                if (tag.gameObject.activeSelf)
                {
                    tag.transform.localPosition = new Vector3(0, y, 0);
                    y += tu.Anchor.tagPadding.y;
                }
            }
        }
    }

    private void OnQuickTagsTableChanged(UIToggle toggle)
    {
        // A null toggle means nothing is selected, so every tag is compared against null.
        var selectedPoint = toggle == null ? null : toggle.GetComponent<QuickTagNG>().PointIO;

        foreach (TagGroup tg in _tagGroups)
        {
            foreach (Tag3D tag in tg.Tags)
            {
                // Highlight is reassigned on every tag, so the previous selection is cleared in
                // the same pass.
                tag.Highlight = selectedPoint == tag.PointIO;
            }
        }
    }

    private void OnAddAllQuickTags()
    {
        // This reads the group's point lists rather than its tags, so points whose tags are hidden
        // still get quick tags.
        foreach (TagGroup tg in _tagGroups)
        {
            foreach (BitInput point in tg.Group.BinaryInputs)
                _quickTagsTable.CreateQuickTag(point);
            foreach (FloatInput point in tg.Group.AnalogueInputs)
                _quickTagsTable.CreateQuickTag(point);
            foreach (IntInput point in tg.Group.IntegerInputs)
                _quickTagsTable.CreateQuickTag(point);
            foreach (BitOutput point in tg.Group.BinaryOutputs)
                _quickTagsTable.CreateQuickTag(point);
            foreach (FloatOutput point in tg.Group.AnalogueOutputs)
                _quickTagsTable.CreateQuickTag(point);
            foreach (IntOutput point in tg.Group.IntegerOutputs)
                _quickTagsTable.CreateQuickTag(point);
        }
    }

    private List<TagGroup> _tagGroups = new List<TagGroup>();

    private FactoryIO.Scripting.UI _ui;
    private QuickTagsTableNG _quickTagsTable;
    private RadioGroupNG _quickTagsRadioGroup;
    private ComponentIO _componentIO;

    #region Nested
    /// <summary>
    /// Links a GroupIO to its anchor and to the tags made for its points; OnOperatingModeChanged
    /// gives Tags a list it shares with the anchor.
    /// </summary>
    public class TagGroup
    {
        public GroupIO Group;
        public Tag3DAnchor Anchor;
        public List<Tag3D> Tags = new List<Tag3D>();
    }
    #endregion
}
