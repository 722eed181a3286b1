/*
 * Places a drag gizmo at the far end of a sensor's range ray and draws a textured line from the
 * ray origin to that end. While a sensor is assigned, its own detection line is hidden. That line
 * is restored when the sensor is replaced or cleared, and disabling the tool clears it.
 */
using System;
using UnityEngine;

public sealed class SensorRangeTool : ToolGizmo
{
    public Material rangeLineMaterial;
    public float rangeLineWidth;
    ISensorWithRange _sensor;
    LineRenderer _rangeLine;

    protected override void Awake()
    {
        base.Awake();

        _rangeLine = new GameObject("RangeLine").AddComponent<LineRenderer>();
        _rangeLine.transform.parent = transform;
        _rangeLine.material = rangeLineMaterial;
        _rangeLine.startWidth = _rangeLine.endWidth = rangeLineWidth;
    }

    void OnEnable()
    {
        _rangeLine.enabled = true;
    }

    void OnDisable()
    {
        if (_rangeLine != null)
        {
            _rangeLine.enabled = false;
        }

        Sensor = null;
    }

    protected override void Update()
    {
        // A null sensor yields null rather than true, so both a missing sensor and a non-editable
        // range skip the update.
        if (Sensor?.IsRangeEditable != true)
        {
            return;
        }

        var ray = Sensor.RangeRay;

        transform.position = ray.origin + (ray.direction * Sensor.Range);
        transform.rotation = Quaternion.LookRotation(ray.direction);

        _rangeLine.SetPosition(0, ray.origin);
        _rangeLine.SetPosition(1, ray.origin + (ray.direction * Sensor.Range));
        // The texture repeats once per 0.04 units, so a range of 2 gives 50 repeats.
        _rangeLine.GetComponent<Renderer>().material.mainTextureScale = new Vector2(Sensor.Range * 25f, 1f);

        base.Update();
    }

    public ISensorWithRange Sensor {
        get {
            return _sensor;
        }
        set
        {
            // Reassigning the same sensor is a no-op, which avoids toggling its line. Otherwise
            // the old sensor's line is shown again before the new one's is hidden.
            if (value == _sensor)
            {
                return;
            }

            if (_sensor != null)
            {
                _sensor.HideDetectionLine = false;
            }

            _sensor = value;
            if (_sensor != null)
            {
                _sensor.HideDetectionLine = true;
            }
        }
    }
}
