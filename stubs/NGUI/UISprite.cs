// Stand-in for NGUI's UISprite: keeps the sprite name and the drawn region as values; nothing is drawn.
using UnityEngine;

public class UISprite : UIWidget
{
    public string spriteName;

    // Fraction of the rectangle drawn: x, y = left, bottom; z, w = right, top.
    public Vector4 drawRegion = new Vector4(0f, 0f, 1f, 1f);
}
