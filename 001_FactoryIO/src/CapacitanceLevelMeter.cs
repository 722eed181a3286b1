/*
 * Reports the liquid height of one column of a LiquidHeightField as a 0–10 value, refreshed on
 * every internal tick of the BulletSharp dynamics world singleton rather than once per frame.
 */
using BulletSharp;
using UnityEngine;

[RequireComponent(typeof(LiquidHeightField))]
public class CapacitanceLevelMeter : MonoBehaviour
{
    public int indexX = 0;
    public int indexZ = 0;

    public float value;
    LiquidHeightField _liquid;

    void Start()
    {
        _liquid = GetComponent<LiquidHeightField>();

        BtDiscreteDynamicsWorld.Instance.InternalTick += InternalTick;
    }

    void OnDestroy()
    {
        if(BtDiscreteDynamicsWorld.Instance != null)
        {
            BtDiscreteDynamicsWorld.Instance.InternalTick -= InternalTick;
        }
    }

    void InternalTick(DynamicsWorld world, float timeStep)
    {
        // Lerp clamps its fraction, so a column at or above maxHeight reads 10, and a column at
        // half of maxHeight reads 5.
        value = Mathf.Lerp(0, 10, (float)(_liquid.Columns[indexX, indexZ].H / _liquid.maxHeight));
        // sometimes value can evaluate to NaN very early, so here this codes handle the situation
        if (float.IsNaN(value))
        {
            value = 0;
        }
    }
}
