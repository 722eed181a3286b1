/*
 * Lets the base sensor detect objects, but a hit on a tank-material shape counts only if the
 * tank's liquid reaches the point at full sensing range; the tank's height field is looked up once
 * per hit body and cached.
 */
using BulletSharp;
using UnityEngine;

public class CapacitiveSensor : Sensor
{
    static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    BtRigidBody _liquidCachedRigidBody;
    LiquidHeightField _liquid;

    #region IOBehaviour

    protected override void ResetState()
    {
        base.ResetState();
        // Clearing the cache forces a fresh height-field lookup on the next tank hit.
        _liquidCachedRigidBody = null;
        _liquid = null;
    }

    protected override bool DetectObject(out float distance)
    {
        var detected = base.DetectObject(out distance);
        DetectLiquid(ref detected, RangeRay);
        return detected;
    }

    #endregion


    void DetectLiquid(ref bool detected, Ray ray)
    {
        if (!detected || _closestHitResult.btShape.material != ShapeMaterial.tank)
            return;

        // The child search runs only when the closest hit is a different body than last time.
        if (_liquidCachedRigidBody != _closestHitResult.btRigidBody)
        {
            _liquidCachedRigidBody = _closestHitResult.btRigidBody;
            _liquid = _closestHitResult.btRigidBody.transform.GetComponentInChildren<LiquidHeightField>();
        }

        var hitPoint = ray.origin + ray.direction * Range;
        var liquidHeight = _liquid.GetLiquidHeight(hitPoint);
        // Example: a liquid height of 0.4 above a field at y 1.0 covers a sample point at y 1.2,
        // since 1.2 < 1.4; an empty tank, with height 0, never detects.
        detected = hitPoint.y < liquidHeight + _liquid.transform.position.y &&
                   liquidHeight > 0f;
    }
}
