/*
 * Plays a looping milling sound for the machining center while PlayMillingSound is set, fading it
 * in after each start and pausing it when the scene is paused. Update acts only in Run; Reset
 * stops the audio and re-arms the rising-edge detector. The door fields and clip are only exposed
 * here for other components.
 */
using UnityEngine;

[RequireComponent(typeof(MachiningCenter))]
[RequireComponent(typeof(MachiningCenterRobot))]
[RequireComponent(typeof(MachiningCenterSwitchBoard))]
public class MachingCenterCNC : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip millingClip;
    public float minAudioVol = 0.01f;
    public float maxAudioVol = 0.6f;
    float pitchValue;
    public Transform door;
    public float doorLength = 0.99f;
    public float doorSpeed = 1f;
    public AudioClip doorMovingClip;
    ContextMediator mediator;
    FactoryIO.Scripting.Scene scene;
    int multiplier;
    RTRIG playRTRIG = new RTRIG();
    void Start()
    {
        // Depends on an object tagged Scripting carrying both the context mediator and the scene.
        GameObject go = GameObject.FindWithTag("Scripting");
        mediator = go.GetComponent<ContextMediator>();
        scene = go.GetComponent<FactoryIO.Scripting.Scene>();
        multiplier = 1;
        // The inspector pitch is kept as the base that time-scale adjustments return to.
        pitchValue = audioSource.pitch;
    }
    void Update()
    {
        if (mediator.Current==Contexts.Run)
        {
            if (scene.Paused)
            {
                if (audioSource.isPlaying)
                    audioSource.Pause();
                return;
            }
            //The rising edge of PlayMillingSound
            if (playRTRIG.CLK(PlayMillingSound))
                audioSource.volume = 0;
            if (PlayMillingSound)
            {
                if (!audioSource.isPlaying)
                {       
                    audioSource.Stop();
                    audioSource.clip = millingClip;
                    audioSource.loop = true;
                    audioSource.Play();
                }
                // Fade-in rate scales with time scale; with multiplier 1 and defaults the volume
                // climbs from 0.01 to 0.6 in about 0.6 seconds.
                audioSource.volume += multiplier *
                  Time.deltaTime * Time.timeScale;
                audioSource.volume = Mathf.Clamp(audioSource.volume, minAudioVol, maxAudioVol);
                // Any non-normal time scale lowers the pitch to 0.4 of its base.
                float timeScaleMul = (Time.timeScale == 1.0f) ? 1.0f : 0.4f;
                audioSource.pitch = pitchValue * timeScaleMul;
            }
            else
            {
                if (audioSource.isPlaying)
                {
                    audioSource.Pause();
                    audioSource.Stop();
                }
                // While idle the volume rests at half the range between the limits, 0.295 with
                // defaults.
                audioSource.volume = (maxAudioVol - minAudioVol) / 2;
                audioSource.pitch = pitchValue;
            }
        }
    }

    public void Reset()
    {
        if (audioSource.isPlaying)
        {
            audioSource.Pause();
            audioSource.Stop();
        }
        PlayMillingSound = false;
        multiplier = 1;
        // Feeding the false value to the edge detector ensures the next true is seen as a rising
        // edge.
        playRTRIG.CLK(PlayMillingSound);
        audioSource.volume = ((maxAudioVol - minAudioVol) / 2);
        audioSource.pitch = pitchValue;
    }

    public bool PlayMillingSound { get; set; }
    public AudioSource AudioSource { get { return audioSource; } }
    public AudioClip DoorClip { get { return doorMovingClip; } }
}
