// Stand-in for the project's own copy of NGUI's UITooltip (static ShowText and Text): the tooltip object
// of the scene shows the given text on its label, and hides it (empty text) for null. Nothing is drawn.
using UnityEngine;

public class UITooltip : MonoBehaviour
{
    static UITooltip _instance;

    public UILabel text;

    // The tooltip's label, or null while the scene has no tooltip.
    public static UILabel Text => _instance ? _instance.text : null;

    public static void ShowText(string tooltipText)
    {
        if (!_instance || _instance.text == null) return;
        _instance.text.text = tooltipText ?? "";
    }

    void Awake()
    {
        _instance = this;
    }

    void OnDestroy()
    {
        if (_instance == this) _instance = null;
    }
}
