// Stand-in for NGUI's UITexture: a widget that keeps the texture it shows; nothing is drawn.
using UnityEngine;

public class UITexture : UIWidget
{
    public Texture mainTexture;
}
