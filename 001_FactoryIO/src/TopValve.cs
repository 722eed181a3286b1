/*
 * Feeds liquid into the column at (indexX, indexZ) on each simulation tick, with a transport delay
 * and a smoothed response to opening. Update scales the falling-stream object and moves the
 * opening indicator to match. Reset, called by LiquidHeightField.Reset, clears the delay line so
 * the delay starts over.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LiquidHeightField))]
public class TopValve : MonoBehaviour
{
    /// <summary>
    /// Delay line of past openings; after the warm-up its length stays fixed, because each tick
    /// dequeues one entry and enqueues one.
    /// </summary>
    private Queue<float> _flowQueue = new Queue<float>();
    public LiquidFall liquidFall;

    public int indexX = 17;
    public int indexZ = 17;
    public float opening;

    public float maxFlow = 0.05f;
    public float flowDelay = 1;
    public float responseTime = 1.0f;

    private float _currentFlow;
    private float _targetFlow;
    private float _currentFlowVelocity;
    private float _currentFlowDelay;

    public Transform indicator;
    public float maxIndicatorX = 0.732f;
    private float _minIndicatorX;
    private float _currentIndPos;
    private float _targetIndPos;
    private float _currentIndVel;

    private LiquidHeightField _liquid;

    private void Start()
    {
        _liquid = GetComponent<LiquidHeightField>();
        _liquid.AddFlows += AddFlow;
        // The indicator's starting z position marks the closed position.
        _minIndicatorX = indicator.transform.localPosition.z;
    }

    private void OnDestroy()
    {
        if (_liquid != null)
        {
            _liquid.AddFlows -= AddFlow;
        }
    }

    private void AddFlow(double dt)
    {
        if (float.IsNaN(opening))
        {
            opening = 0;
        }

        opening = Mathf.Clamp(opening, 0, 10);
        // During the first flowDelay seconds openings are only queued, e.g. about 50 ticks at dt
        // 0.02, so changes reach the flow that many ticks later.
        if (_currentFlowDelay < flowDelay)
        {
            _flowQueue.Enqueue(opening);
            _currentFlowDelay += (float)dt;
            return;
        }

        var flowOpening = _flowQueue.Dequeue();

        // Target flow is proportional to the delayed opening, from 0 up to maxFlow at 10, and the
        // actual flow approaches it over responseTime.
        _targetFlow = Mathf.Lerp(0.0f, maxFlow, flowOpening / 10);
        _currentFlow = Mathf.SmoothDamp(_currentFlow, _targetFlow, ref _currentFlowVelocity, responseTime);

        var xIndex = Random.Range(0, 1);
        var zIndex = Random.Range(0, 1);
        _liquid.AddFlow(indexX + xIndex, indexZ + zIndex, _currentFlow);

        _flowQueue.Enqueue(opening);
    }

    #region Utilities

    private void Update()
    {
        var liquidScale = maxFlow;
        // Stream width reaches 0.125 at maxFlow, and very small widths snap to 0 so no stream
        // shows.
        var fallScale = 0.125f * _currentFlow / liquidScale;

        if (fallScale < 0.001f)
        {
            fallScale = 0f;
        }

        // Stretches the stream from its own height down to the liquid surface at the liquid origin
        // plus averageHeight.
        var height = liquidFall.transform.position.y - _liquid.transform.position.y - (float)_liquid.averageHeight;
        liquidFall.transform.localScale = new Vector3(fallScale, height, fallScale);

        var indPos = indicator.localPosition;
        // Smooths opening / 10 toward 0–1 and maps it between the closed and maxIndicatorX
        // positions.
        _currentIndPos = Mathf.SmoothDamp(_currentIndPos, (opening / 10.0f), ref _currentIndVel, responseTime);

        indPos.z = Mathf.Lerp(_minIndicatorX, maxIndicatorX, _currentIndPos);
        indicator.localPosition = indPos;
    }

    /// <summary>
    /// Clears the queue and the elapsed delay so the warm-up runs again, along with the smoothed
    /// flow and indicator state.
    /// </summary>
    public void Reset()
    {
        opening = 0;
        _currentFlow = 0;
        _targetFlow = 0;
        _currentFlowVelocity = 0;
        _currentFlowDelay = 0;

        _flowQueue.Clear();

        _currentIndPos = 0;
        _currentIndVel = 0;
    }

    #endregion
}
