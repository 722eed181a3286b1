using FactoryIO.Scripting;
using UnityEngine;

/// <summary>
/// Base for modal windows: a background with a show and a hide alpha tween, plus an optional
/// previous window to return to on close.
/// </summary>
public abstract class WindowBaseNG : MonoBehaviour, IWindowNG
{
    protected UI ui;
    protected GameObject background;
    protected TweenAlpha showTween;
    protected TweenAlpha hideTween;

    protected bool awoke;

    public delegate void WindowStateChanged(WindowBaseNG sender);
    public WindowStateChanged WindowOpened;
    public WindowStateChanged WindowClosed;

    protected virtual void Awake()
    {
        // Guards against a second run when ForceAwake already ran Awake before Unity does.
        if (awoke) return;

        ui = GameObject.FindWithTag("Scripting").GetComponent<UI>();
        background = transform.Find("Background").gameObject;

        BoxCollider c = background.GetComponent<BoxCollider>();
        // A huge trigger collider across the background catches clicks meant for whatever lies
        // behind the window.
        c.size = new Vector3(10000, 10000, 0);
        c.isTrigger = true;

        TweenAlpha[] tweeners = background.GetComponents<TweenAlpha>();
        // Relies on component order on the background: the first TweenAlpha shows and the second
        // hides.
        showTween = tweeners[0];
        hideTween = tweeners[1];

        // add ChangeCursorOnHover component to background
        ChangeCursorOnHover ccoh = background.AddComponent<ChangeCursorOnHover>();
        ccoh.cursor = CursorManager.Cursors.Default;

        awoke = true;
    }

    /// <summary>Forces this window GameObject's loading by invoking it's Awake(). It will only execute once.</summary>
    public void ForceAwake()
    {
        if (!awoke)
        {
            Awake();
        }
    }
    public virtual void Show()
    {
        // Showing an already visible window does nothing, so open events fire once per opening.
        if (!IsVisible)
        {
            ui.AddToWindowList(this);

            // Deactivate hideTween, since otherwise the element becomes transparent when activating
            hideTween.enabled = false;

            // Activate and play the show effect forward
            showTween.enabled = true;
            showTween.ResetToBeginning();
            showTween.PlayForward();

            background.SetActive(true);

            if (WindowOpened != null)
            {
                WindowOpened(this);
            }

            UITooltip.ShowText(null);
        }
    }

    public virtual void Hide()
    {
        if (!IsVisible)
        {
            return;
        }

        ui.RemoveFromWindowList(this);

        // Deactivate showTween, since otherwise the element becomes transparent when activating
        showTween.enabled = false;

        // Activate and play the hide effect forward
        hideTween.enabled = true;
        hideTween.ResetToBeginning();
        hideTween.PlayForward();

        if (WindowClosed != null)
        {
            WindowClosed(this);
        }

        // Returning to the previous window is one-shot; the link is cleared after use.
        if (PrevWindow != null)
        {
            PrevWindow.Show();
            PrevWindow = null;
        }

        UITooltip.ShowText(null);

        // If the window is hidden and opened and the I/O name changes
        // the default label isn't updated. This does it.
        DriverManager.Instance.FireOnIONameChanged();
    }

    public IWindowNG PrevWindow
    {
        get;
        set;
    }

    public virtual void SetDeactive()
    {
        background.SetActive(false);
    }

    public bool IsVisible
    {
        get
        {
            if (background == null) return false;

            // A window playing its hide tween already counts as hidden even while its background
            // is still active.
            return background.activeSelf && !hideTween.enabled;
        }
    }
}
