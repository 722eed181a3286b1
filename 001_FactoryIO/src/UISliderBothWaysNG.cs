using UnityEngine;

/// <summary>
/// A slider that can go both ways from a centre origin: with bothWays its value runs from -1 to 1 and the foreground
/// fills from the middle towards it; without, it is the plain 0..1 slider.
/// </summary>
public class UISliderBothWaysNG : UISlider
{
    public bool bothWays;

    public new float value
    {
        get { return bothWays ? base.value * 2f - 1f : base.value; }
        set { base.value = bothWays ? (value + 1f) * 0.5f : value; }
    }

    public override void ForceUpdate()
    {
        if (!bothWays)
        {
            base.ForceUpdate();
            return;
        }

        if (foregroundWidget is UISprite sprite)
        {
            sprite.drawRegion = new Vector4(Mathf.Min(0.5f, base.value), 0f, Mathf.Max(0.5f, base.value), 1f);
        }
    }
}
