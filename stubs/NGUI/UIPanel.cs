// Stand-in for NGUI's UIPanel: keeps its alpha and clip region as values; nothing is clipped or drawn.
using UnityEngine;

public class UIPanel : UIRect
{
    float _alpha = 1f;

    // Offset of the clip region, moved by scroll views.
    public Vector2 clipOffset;

    // Clip region in the panel's space: x, y = centre; z, w = width, height.
    public Vector4 baseClipRegion;

    public override float alpha
    {
        get => _alpha;
        set => _alpha = Mathf.Clamp01(value);
    }

    // Corners of the clip region (bottom-left, top-left, top-right, bottom-right) in world space.
    public Vector3[] worldCorners
    {
        get
        {
            float cx = baseClipRegion.x + clipOffset.x, cy = baseClipRegion.y + clipOffset.y;
            float hx = baseClipRegion.z * 0.5f, hy = baseClipRegion.w * 0.5f;
            return new[]
            {
                transform.TransformPoint(new Vector3(cx - hx, cy - hy, 0f)),
                transform.TransformPoint(new Vector3(cx - hx, cy + hy, 0f)),
                transform.TransformPoint(new Vector3(cx + hx, cy + hy, 0f)),
                transform.TransformPoint(new Vector3(cx + hx, cy - hy, 0f)),
            };
        }
    }
}
