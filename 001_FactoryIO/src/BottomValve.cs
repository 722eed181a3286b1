/*
 * Drains liquid from one column of a LiquidHeightField through a valve whose open area eases
 * toward a 0–10 opening command. Start subscribes AddFlow to the field's AddFlows event, and each
 * time it fires the outflow is computed from the orifice equation at the field's average height.
 * That flow is removed at (indexX, indexZ) and also published as a 0–10 flow meter reading. Update
 * moves the indicator between its starting height and maxIndicatorY in proportion to the current
 * open area.
 */
using UnityEngine;

[RequireComponent(typeof(LiquidHeightField))]
public class BottomValve : MonoBehaviour
{
    public int indexX = 16;
    public int indexZ = 16;

    public float opening;
    public float radius = 0.125f;
    float _maxArea = 0.05f;
    float _currentArea;
    float _targetArea;
    float _currentAreaVelocity;
    public float responseTime = 1.0f;
    public float flowMeterValue;

    const double Cd = 0.9409;

    public Transform indicator;
    float _minIndicatorY;
    public float maxIndicatorY = 1.0f;
    LiquidHeightField _liquid;

    void Start()
    {
        _liquid = GetComponent<LiquidHeightField>();
        _liquid.AddFlows += AddFlow;
        _minIndicatorY = indicator.transform.localPosition.y;
    }

    void OnDestroy()
    {
        if (_liquid != null)
        {
            _liquid.AddFlows -= AddFlow;
        }
    }

    void AddFlow(double dt)
    {
        _maxArea = Mathf.PI * radius * radius;
        // Flow through the fully open valve at maxHeight, used as the full-scale reading so that
        // such a flow makes the meter read 10.
        float max = (float)(Cd * _maxArea * System.Math.Pow(2 * _liquid.G * _liquid.maxHeight, 0.5));
        opening = Mathf.Clamp(opening, 0, 10);
        // sometimes opening can evaluate to NaN very early, so here this codes handle the situation
        if (float.IsNaN(opening))
        {
            opening = 0;
        }
        // Example: opening 5 with radius 0.125 gives a target area of π·0.015625/2, about 0.0245.
        _targetArea = Mathf.Lerp(0, _maxArea, opening / 10);
        // Without a deltaTime argument, SmoothDamp advances by Time.deltaTime and not by the dt
        // passed in.
        _currentArea = Mathf.SmoothDamp(_currentArea, _targetArea, ref _currentAreaVelocity, responseTime);
        var q = (float)(Cd * _currentArea * System.Math.Pow(2 * _liquid.G * _liquid.averageHeight, 0.5));
        flowMeterValue = Mathf.Lerp(0, 10, q / max);
        // cut off incorrect value
        if (flowMeterValue < 0.01f)
        {
            flowMeterValue = 0;
        }
        // The negative sign makes this an outflow from the column.
        _liquid.AddFlow(indexX, indexZ, -q);
    }

    void Update()
    {
        Vector3 localPosition = indicator.localPosition;
        localPosition.y = Mathf.Lerp(_minIndicatorY, maxIndicatorY, _currentArea / _maxArea);
        indicator.localPosition = localPosition;
    }

    public void Reset()
    {
        opening = 0;
        _currentArea = 0;
        _targetArea = 0;
        _currentAreaVelocity = 0;
    }
}
