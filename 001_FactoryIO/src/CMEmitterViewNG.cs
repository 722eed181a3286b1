/*
 * Exposes the emission settings of the first selected component's Emitter as properties for the
 * context menu's controls. Show must run first to capture the Emitter; until then every getter
 * returns 0 or false and every setter does nothing. The setters write straight to the Emitter
 * rather than adding a command.
 */
using UnityEngine;

public class CMEmitterViewNG : MonoBehaviour
{
    private Emitter _emitter;

    public void Show()
    {
        _emitter = Context.ComponentIOs[0].GetComponent<Emitter>();
        NGUITools.SetActive(gameObject, true);
    }

    public void Hide()
    {
        HideSecundaryViews();
        NGUITools.SetActive(gameObject, false);
    }

    /// <summary>
    /// Empty, but ContextMenuNG.HideSecundaryViews calls it on this view as on the others.
    /// </summary>
    public void HideSecundaryViews()
    {
    }

    public float MaxTimeValue
    {
        get
        {
            if (_emitter == null)
                return 0.0f;

            return _emitter.MaxTimeToEmit;
        }

        set
        {
            if (_emitter != null)
                _emitter.MaxTimeToEmit = value;
        }
    }

    public float MinTimeValue
    {
        get
        {
            if (_emitter == null)
                return 0.0f;

            return _emitter.MinTimeToEmit;
        }

        set
        {
            if (_emitter != null)
                _emitter.MinTimeToEmit = value;
        }
    }

    public float UpToValue
    {
        get
        {
            if (_emitter == null)
                return 0.0f;

            return _emitter.UpTo;
        }

        set
        {
            // UpTo takes whole numbers, so the float is rounded: 2.6 becomes 3, and 2.5 becomes 2
            // because Mathf.RoundToInt rounds halves to the even number.
            if (_emitter != null)
                _emitter.UpTo = Mathf.RoundToInt(value);
        }
    }

    public bool RandomPartPositionValue
    {
        get
        {
            return _emitter != null && _emitter.RandomPartPosition;
        }
        set
        {
            if (_emitter != null)
                _emitter.RandomPartPosition = value;
        }
    }

    public bool RandomPartOrientationValue
    {
        get
        {
            return _emitter != null && _emitter.RandomPartOrientation;
        }
        set
        {
            if (_emitter != null)
                _emitter.RandomPartOrientation = value;
        }
    }

    public ContextMenuNG Context { get; set; }
}
