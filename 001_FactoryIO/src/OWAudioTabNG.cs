/*
 * Audio options tab that offers sound enable and volume as bindable properties over an AudioProxy
 * created in Awake. Each frame the volume slider is enabled only while sound is on, and
 * DefaultClicked resets audio through the proxy.
 */
using FactoryIO.Scripting;
using UnityEngine;

public class OWAudioTabNG : ContentWindowNG
{
    public bool EnableSoundValue
    {
        // With no proxy, sound reads as enabled and volume as 0, and both setters do nothing.
        get => audioProxy == null || audioProxy.enabled;
        set 
        {
            if (audioProxy != null)
                audioProxy.enabled = value;
        }
    }

    public float VolumeValue
    {
        get => audioProxy != null ? audioProxy.volume : 0;
        set
        {
            if (audioProxy != null)
                audioProxy.volume = value;
        }
    }

    private AudioProxy audioProxy;

    private UISlider volumeSlider;

    protected override void Awake()
    {
        base.Awake();
        audioProxy = new AudioProxy(GameObject.FindWithTag("Scripting").GetComponent<FactoryIO.Scripting.Audio>());
        volumeSlider = transform.Find("VolumeSlider").GetComponent<UISlider>();
    }

    protected override void Update()
    {
        base.Update();
        volumeSlider.IsEnabled = EnableSoundValue;
    }

    public void DefaultClicked()
    {
        audioProxy.reset();
    }
}
