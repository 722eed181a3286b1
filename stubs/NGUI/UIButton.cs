// Stand-in for NGUI's UIButtonColor and UIButton (with the members the project's own copy added: onHover,
// onPress, isPressed, isHover, DoMouseUp, DoClickJustVisual). The button keeps its state and fires its
// delegates when the event system's messages (OnClick, OnPress, OnHover) reach it. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
    public enum State { Normal, Hover, Pressed, Disabled }

    State _state = State.Normal;
    Color _defaultColor;
    bool _defaultColorSet;

    protected UIWidget TargetWidget => GetComponent<UIWidget>();

    public Color defaultColor
    {
        get
        {
            if (!_defaultColorSet)
            {
                UIWidget widget = TargetWidget;
                _defaultColor = widget != null ? widget.color : Color.white;
                _defaultColorSet = true;
            }
            return _defaultColor;
        }
        set
        {
            _defaultColor = value;
            _defaultColorSet = true;
        }
    }

    public State state
    {
        get => _state;
        set
        {
            if (_state == value) return;
            _state = value;
            ApplyState();
        }
    }

    protected virtual void ApplyState()
    {
        UIWidget widget = TargetWidget;
        if (widget != null && _state == State.Normal) widget.color = defaultColor;
    }
}

public class UIButton : UIButtonColor
{
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();
    public List<EventDelegate> onHover = new List<EventDelegate>();
    public List<EventDelegate> onPress = new List<EventDelegate>();

    [SerializeField] string mNormalSprite;
    [SerializeField] string mDisabledSprite;
    bool _enabled = true;

    public bool isPressed { get; private set; }
    public bool isHover { get; private set; }

    // Buttons answer the left mouse button only, unless a subclass takes right clicks too.
    protected virtual bool DetectRightMouseTouch => false;

    public string normalSprite
    {
        get
        {
            if (mNormalSprite == null)
            {
                UISprite sprite = TargetWidget as UISprite;
                mNormalSprite = sprite != null ? sprite.spriteName : null;
            }
            return mNormalSprite;
        }
        set
        {
            mNormalSprite = value;
            if (state != State.Disabled) ApplyState();
        }
    }

    public string disabledSprite
    {
        get => mDisabledSprite;
        set
        {
            mDisabledSprite = value;
            if (state == State.Disabled) ApplyState();
        }
    }

    public bool isEnabled
    {
        get
        {
            Collider collider = GetComponent<Collider>();
            return enabled && _enabled && (collider == null || collider.enabled);
        }
        set
        {
            _enabled = value;
            Collider collider = GetComponent<Collider>();
            if (collider != null) collider.enabled = value;
            if (!value)
            {
                isPressed = false;
                isHover = false;
            }
            state = value ? State.Normal : State.Disabled;
        }
    }

    protected override void ApplyState()
    {
        base.ApplyState();
        UISprite sprite = TargetWidget as UISprite;
        if (sprite == null) return;
        string name = state == State.Disabled && !string.IsNullOrEmpty(mDisabledSprite) ? mDisabledSprite : normalSprite;
        if (name != null) sprite.spriteName = name;
    }

    void Fire(List<EventDelegate> list)
    {
        UIButton previous = current;
        current = this;
        try
        {
            EventDelegate.Execute(list);
        }
        finally
        {
            current = previous;
        }
    }

    // Messages from the event system.
    void OnHover(bool isOver)
    {
        if (!isEnabled || isHover == isOver) return;
        isHover = isOver;
        if (!isPressed) state = isOver ? State.Hover : State.Normal;
        Fire(onHover);
    }

    void OnPress(bool pressed)
    {
        if (!isEnabled || isPressed == pressed) return;
        if (pressed && UICamera.currentTouchID == -2 && !DetectRightMouseTouch) return;
        isPressed = pressed;
        state = pressed ? State.Pressed : isHover ? State.Hover : State.Normal;
        Fire(onPress);
    }

    void OnClick()
    {
        if (!isEnabled) return;
        if (UICamera.currentTouchID == -2 && !DetectRightMouseTouch) return;
        Fire(onClick);
    }

    // Ends a press as if the mouse button had been released, without a click.
    public void DoMouseUp()
    {
        OnPress(false);
    }

    // Shows the button as clicked for a moment; with nothing drawn there is nothing to show.
    public void DoClickJustVisual(float duration)
    {
    }
}
