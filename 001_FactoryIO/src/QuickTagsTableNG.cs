/*
 * Holds the quick-tag rows, one per point, in a scrolling NGUI grid. CreateQuickTag picks a prefab
 * by data type and sensor/actuator role, instantiates it under the grid, binds it to the point,
 * registers its toggle in the radio group and selects it. A dictionary from point to row prevents
 * duplicates and backs removal, permission refreshes and clearing. Any change to the rows sets
 * repositionNow; when the grid then repositions, the scroll view is reset and the background is
 * resized to fit.
 */
using System.Collections.Generic;
using FactoryIO.Scripting;
using UnityEngine;

public class QuickTagsTableNG : MonoBehaviour
{
    /// <summary>
    /// One row per point, keyed by the PointIO object itself.
    /// </summary>
    private Dictionary<PointIO, QuickTagNG> _pointIODic = new Dictionary<PointIO, QuickTagNG>();

    public Transform GridTransform { get { return _grid.transform; } }
    public bool IsVisible
    {
        get { return _containerGO.activeSelf; }
        set
        {
            if (value) Show();
            else Hide();
        }
    }

    public GameObject quickTagBinarySensorPrefab;
    public GameObject quickTagBinaryActuatorPrefab;
    public GameObject quickTagAnalogueSensorPrefab;
    public GameObject quickTagAnalogueActuatorPrefab;
    public GameObject quickTagIntSensorPrefab;
    public GameObject quickTagIntActuatorPrefab;
    public AnimationCurve fadeToDistanceCurve;

    public Vector2 bgPadding = Vector2.zero;
    public RadioGroupNG RadioGroup { get; private set; }

    InstructorProxy _instructorProxy;

    GameObject _containerGO;
    UISprite _background;
    UIGrid _grid;
    UIScrollView _gridScrollView;


    void Awake()
    {
        GameObject instructorGO = GameObject.FindWithTag("Scripting");
        // A single proxy is made here and handed to every row this table creates.
        _instructorProxy = new InstructorProxy(instructorGO.GetComponent<Instructor>());

        _containerGO = transform.Find("Container").gameObject;
        _background = _containerGO.transform.Find("Background").GetComponent<UISprite>();
        _grid = _containerGO.transform.Find("GridPanel").Find("Grid").GetComponent<UIGrid>();
        _gridScrollView = _containerGO.transform.Find("GridPanel").GetComponent<UIScrollView>();
        RadioGroup = _grid.GetComponent<RadioGroupNG>();

        _grid.onReposition += OnGridRepositioned;
    }

    void OnDestroy()
    {
        if(_grid)
            _grid.onReposition -= OnGridRepositioned;
    }

    void OnGridRepositioned()
    {
        _gridScrollView.ResetPosition();
        _gridScrollView.UpdateScrollbars();
        _gridScrollView.ForceScrollBarsAlphaUpdate = true; // Bug fix: refresh sprites and constant alpha display
        UpdateBackground();
    }

    public void Show()
    {
        // Show needs Awake to have run; Hide also tolerates a missing container.
        if (_containerGO.activeSelf) return;

        _containerGO.SetActive(true);
    }

    public void Hide()
    {
        if (_containerGO == null || !_containerGO.activeSelf) return; 

        _containerGO.SetActive(false);
    }

    GameObject GetPrefab(PointIO.DataType point, EngineIO.MemoryType memory)
    {
        if (point == PointIO.DataType.Bit)
        {
            // Any memory type other than Sensor gets the actuator prefab, and a data type other
            // than Bit, Float or Int returns null.
            if (memory == EngineIO.MemoryType.Sensor) return quickTagBinarySensorPrefab;
            return quickTagBinaryActuatorPrefab;
        }
        if (point == PointIO.DataType.Float)
        {
            if (memory == EngineIO.MemoryType.Sensor) return quickTagAnalogueSensorPrefab;
            return quickTagAnalogueActuatorPrefab;
        }
        if (point == PointIO.DataType.Int)
        {
            if (memory == EngineIO.MemoryType.Sensor) return quickTagIntSensorPrefab;
            return quickTagIntActuatorPrefab;
        }

        return null;
    }

    public bool CreateQuickTag(PointIO pointIO)
    { 
        // Check for repeated quick tag
        if (_pointIODic.ContainsKey(pointIO))
        {
            // A second request for the same point only selects its existing row and returns false.
            RadioGroup.SetSelectedToggle(_pointIODic[pointIO].GetComponent<UIToggle>(), true);
            return false;
        }
        
        GameObject go = NGUITools.AddChild(_grid.gameObject, GetPrefab(pointIO.Type, pointIO.MemoryType));
        QuickTagNG tag = go.GetComponent<QuickTagNG>();
        tag.InstructorProxy = _instructorProxy;
        tag.SetIO(pointIO);
        
        // Assigns grid view to mouse scroll, so when the user scrolls in the quick tags region the grid is also scrolled
        MouseScrollUI[] mouseScrolls = go.GetComponentsInChildren<MouseScrollUI>(true);
        for (int i = 0; i < mouseScrolls.Length; i++)
            mouseScrolls[i].scrollView = _gridScrollView;

        _pointIODic.Add(pointIO, tag);
        
        UIToggle toggle = go.GetComponent<UIToggle>();
        RadioGroup.AddItem(toggle);
        RadioGroup.SetSelectedToggle(toggle, true);
        
        // Adding a row always shows the table and schedules a grid reposition, which in turn
        // resizes the background.
        IsVisible = true;
        _grid.repositionNow = true;
        
        return true;
    }

    public void RemoveQuickTag(PointIO pointIO)
    {
        // Points without a row are ignored, so a second removal of the same point does nothing.
        if (!_pointIODic.ContainsKey(pointIO)) return;
        
        var tag = _pointIODic[pointIO];
        if (tag && tag.gameObject)
        {
            // Destroy is deferred to the end of the frame
            Destroy(tag.gameObject);
        }

        _pointIODic.Remove(pointIO);
        if (_grid) _grid.repositionNow = true;
        
        // The table hides itself once its last row is removed.
        if (_pointIODic.Count == 0) Hide();
    }

    public void DeselectAll()
    {
        RadioGroup.SetSelectedToggle(null, true);
    }

    public void RemoveGroupIO(GroupIO groupIO)
    {
        // Removes every input and output of the group across all three data types; RemoveQuickTag
        // skips points that have no row.
        for (int i = 0; i < groupIO.BinaryInputs.Count; i++)
            RemoveQuickTag(groupIO.BinaryInputs[i]);
        for (int i = 0; i < groupIO.BinaryOutputs.Count; i++)
            RemoveQuickTag(groupIO.BinaryOutputs[i]);

        for (int i = 0; i < groupIO.AnalogueInputs.Count; i++)
            RemoveQuickTag(groupIO.AnalogueInputs[i]);
        for (int i = 0; i < groupIO.AnalogueOutputs.Count; i++)
            RemoveQuickTag(groupIO.AnalogueOutputs[i]);

        for (int i = 0; i < groupIO.IntegerInputs.Count; i++)
            RemoveQuickTag(groupIO.IntegerInputs[i]);
        for (int i = 0; i < groupIO.IntegerOutputs.Count; i++)
            RemoveQuickTag(groupIO.IntegerOutputs[i]);
    }

    public void ClearAllTags()
    {
        foreach (KeyValuePair<PointIO, QuickTagNG> pair in _pointIODic)
        {
            // Destroy is deferred to the end of the frame
            Destroy(pair.Value.gameObject);
        }
        // Unlike RemoveQuickTag, clearing leaves the table's visibility unchanged.
        _pointIODic.Clear();

        _grid.repositionNow = true;
    }

    public void UpdatePermissions()
    {
        // Each row only sets a flag here; the collider refresh happens in its next Update.
        foreach (QuickTagNG tag in _pointIODic.Values)
            tag.ConfigPermissions();
    }

    void UpdateBackground()
    {
        // With no rows, the background is disabled and its anchors are left untouched.
        _background.enabled = _grid.transform.childCount > 0;

        if (!_background.enabled) return;

        _background.bottomAnchor.target = _gridScrollView.transform;

        // When the grid scrolls, the background's bottom sits at the scroll view's bottom less the
        // padding. Otherwise it ends just under the last row, anchored to the scroll view's top:
        // for 3 rows, cellHeight 30 and bgPadding.y 10, it sits 100 units below the top.
        if (_gridScrollView.shouldMoveVertically)
        {
            _background.bottomAnchor.relative = 0;
            _background.bottomAnchor.absolute = Mathf.RoundToInt(-bgPadding.y);
        }
        else
        {
            float sizeY = _grid.transform.childCount * _grid.cellHeight;
            _background.bottomAnchor.relative = 1;
            _background.bottomAnchor.absolute = Mathf.RoundToInt(-sizeY - bgPadding.y);
        }

        _background.UpdateAnchors();
    }

}
