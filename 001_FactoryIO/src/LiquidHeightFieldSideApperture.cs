/*
 * While open, drains liquid on each simulation tick from one column of the LiquidHeightField on
 * the same GameObject, at a rate of Cd * A * sqrt(2 * G * head).
 */
using System;
using UnityEngine;

[RequireComponent(typeof(LiquidHeightField))]
public class LiquidHeightFieldSideApperture : MonoBehaviour
{
    public Transform apperture;
    public int appertureIndexX = 8;
    public int appertureIndexZ = 8;
    public bool open;

    private LiquidHeightField _liquid;
    private const double Cd = 0.6013999999999999;
    public float A = 0.1f;

    private void Start()
    {
        _liquid = GetComponent<LiquidHeightField>();
        _liquid.AddFlows += AddFlow;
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
        if (!open) 
            return;

        // Head is the average liquid height above the aperture's height relative to the liquid's
        // origin, floored at 0; a head of 0.5 gives 0.6014 * 0.1 * sqrt(9.81) ≈ 0.188 removed.
        var height = Mathf.Max(0, (float)(_liquid.averageHeight - (apperture.position.y - _liquid.transform.position.y)));
        var a = Cd * A * Math.Pow(2 * _liquid.G * height, 0.5);
        _liquid.AddFlow(appertureIndexX, appertureIndexZ, -a);
    }
}
