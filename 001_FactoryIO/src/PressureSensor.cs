/*
 * Sets value on every fixed update to a 0–10 reading from the pressure at the average liquid
 * height relative to the pressure at maxHeight.
 */
using UnityEngine;

[RequireComponent(typeof(LiquidHeightField))]
public class PressureSensor : MonoBehaviour
{
    private LiquidHeightField _liquid;
    public float value;

    private void Start() 
    {
        _liquid = GetComponent<LiquidHeightField>();
    }

    private void FixedUpdate()
    {
        var a = (float)(_liquid.averageHeight * _liquid.R * _liquid.G + _liquid.E);
        var b = (float)(_liquid.maxHeight * _liquid.R * _liquid.G + _liquid.E);
        // E is added to both pressures, so with the defaults an empty tank reads about 10 * 101325
        // / 130702 ≈ 7.75 and a full one 10.
        value = Mathf.Lerp(0, 10, (float)(a/b));
    }
}
