using UnityEngine;

/// <summary>
/// A slider that can also show values on both sides of an origin: with bothWays set, the middle of its range is the
/// origin and the foreground fills from there to the value, to the left for values below it.
/// </summary>
public class UISliderBothWaysNG : UISlider
{
    public bool bothWays;

    public override void ForceUpdate()
    {
        if (!bothWays)
        {
            base.ForceUpdate();
            return;
        }

        if (foregroundWidget is UISprite sprite)
            sprite.drawRegion = new Vector4(Mathf.Min(0.5f, value), 0f, Mathf.Max(0.5f, value), 1f);
    }
}
