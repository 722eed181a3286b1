// Stand-in for NGUI's NGUIMath: the bounds and rounding helpers the project calls.
using UnityEngine;

public static class NGUIMath
{
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans) => CalculateAbsoluteWidgetBounds(trans, false);

    // World-space box around the corners of every widget under the transform (the inactive ones too when
    // asked); a zero-size box at the transform when there is none.
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans, bool considerInactive)
    {
        if (trans == null) return new Bounds(Vector3.zero, Vector3.zero);
        bool found = false;
        Vector3 min = Vector3.zero, max = Vector3.zero;
        foreach (UIWidget widget in trans.GetComponentsInChildren<UIWidget>(considerInactive))
        {
            if (!considerInactive && !widget.enabled) continue;
            foreach (Vector3 corner in widget.worldCorners)
            {
                if (!found)
                {
                    min = max = corner;
                    found = true;
                }
                else
                {
                    min = Vector3.Min(min, corner);
                    max = Vector3.Max(max, corner);
                }
            }
        }
        if (!found) return new Bounds(trans.position, Vector3.zero);
        var bounds = new Bounds();
        bounds.SetMinMax(min, max);
        return bounds;
    }

    public static Vector3 MakeVector3PixelPerfect(Vector3 v)
    {
        return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
    }
}
