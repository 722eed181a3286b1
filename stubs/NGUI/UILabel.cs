// Stand-in for NGUI's UILabel: keeps its text; with no font there is nothing to measure or draw.
using UnityEngine;

public class UILabel : UIWidget
{
    string _text = "";

    public string text
    {
        get => _text;
        set => _text = value ?? "";
    }

    // Without font metrics the printed area is the label's own rectangle.
    public Vector2 printedSize => new Vector2(width, height);

    // No font to measure the text with: it is taken as fitting unchanged.
    public bool Wrap(string text, out string final)
    {
        final = text;
        return true;
    }
}
