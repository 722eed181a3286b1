/*
 * Shows and toggles the encoder of the first selected component's current operating mode. Show
 * captures that encoder; reading returns false until then, and writing issues a use-encoder
 * command through the UI for the first component only.
 */
using UnityEngine;

public class CMEncoderViewNG : MonoBehaviour
{
    private Encoder _encoder;
    private UIToggle _encoderCB;

    public void Show()
    {
        ComponentIO component = Context.ComponentIOs[0];
        _encoder = component.OperatingModes[component.CurrentOperatingMode].Encoder;
        NGUITools.SetActive(gameObject, true);
    }

    public void Hide()
    {
        HideSecundaryViews();
        NGUITools.SetActive(gameObject, false);
    }

    public void HideSecundaryViews()
    {
    }

    public bool UseEncoderValue
    {
        get
        {
            return _encoder != null && _encoder.IsEnabled;
        }

        set
        {
            if (_encoder == null)
                return;

            Context.UI.AddUseEncoderCommand(Context.ComponentIOs[0], value);
        }
    }

    public ContextMenuNG Context { get; set; }
}
