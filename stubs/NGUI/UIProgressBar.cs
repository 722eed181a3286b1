// Stand-in for NGUI's UIProgressBar, UISlider (with IsEnabled, added by the project's own copy) and
// UIScrollBar: a value from 0 to 1 that fires onChange on each real change and shows as the fill of its
// foreground sprite. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
    public UIWidget foregroundWidget;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    float _value = 1f;

    public float value
    {
        get => _value;
        set
        {
            value = Mathf.Clamp01(value);
            if (_value == value) return;
            _value = value;
            ForceUpdate();
            EventDelegate.Execute(onChange);
        }
    }

    // Shows the value as the drawn part of the foreground sprite.
    public virtual void ForceUpdate()
    {
        if (foregroundWidget is UISprite sprite) sprite.drawRegion = new Vector4(0f, 0f, _value, 1f);
    }
}

public class UISlider : UIProgressBar
{
    bool _isEnabled = true;

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            _isEnabled = value;
            Collider collider = GetComponent<Collider>();
            if (collider != null) collider.enabled = value;
        }
    }
}

public class UIScrollBar : UIProgressBar
{
}
