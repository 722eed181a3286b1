/*
 * Base for clickable push buttons. In Run mode a left press on buttonRB within 10 m sets a click
 * flag, and a release anywhere clears it. In momentary mode the button goes down while held and
 * comes up on release. In alternate mode each new press toggles it down or up. Operating modes
 * read IsPressed and write LightButtonOn, which sets the emissive color each frame. Subclasses set
 * IsNormallyClosed. ResetState restores the start pose, stops sound and clears all state; it runs
 * on the switch to Edit.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class PushButton : ComponentIO {

    public Transform    button;
    public BtRigidBody  buttonRB;
    public Text         label;
    public float        buttonPressedDelta;
    public AudioClip    pushedIn;
    public AudioClip    pushedOut;

    public bool         LightButtonOn { get; set; }
    public bool         IsPressed { get; private set; }

    /// <summary>
    /// Only subclasses set this, in Awake; operating modes use it to invert the reported input.
    /// </summary>
    public bool         IsNormallyClosed { get; protected set; }
    public bool         AlternateMode { get; set; }

    public Color        onColor = Color.green;
    public Color        offColor = Color.gray;

    private Vector3     _resetPosition;
    private Quaternion  _resetRotation;

    public Renderer     emissiveRenderer;
    private bool        _clickingPreviousState;
    private bool        _clicking;
    private bool        _buttonIsDown;
    private Camera      _raycastCamera;
    private AudioSource _audioSource;

    #region Message

    private void Start() {
        _raycastCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
        _audioSource = GetComponent<AudioSource>();
        _resetPosition = button.transform.localPosition;
        _resetRotation = button.transform.localRotation;

        if (ColorChoice != null) {
            void OnColorChoiceChange(ColorDefinition color) {
                onColor = color.Primary;
                offColor = color.Secondary;
                Common.SetEmissiveColor(emissiveRenderer, 0, LightButtonOn ? onColor : offColor);
            }

            ColorChoice.Changed += OnColorChoiceChange;
            OnColorChoiceChange(ColorChoice.Current);
        }
        // Start always ends showing offColor, overriding the color the handler just painted.
        Common.SetEmissiveColor(emissiveRenderer, 0, offColor);
    }

    #endregion

    #region Protected instance methods

    protected override void ResetState() {
        button.transform.localPosition = _resetPosition;
        button.transform.localRotation = _resetRotation;
        // Stopping clears any one-shot sound that is still playing, so a reset is silent.
        _audioSource.Pause();
        _audioSource.Stop();
        Common.SetEmissiveColor(emissiveRenderer, 0, offColor);
        IsPressed = _buttonIsDown = LightButtonOn = false;
    }

    protected override void OnChangeToEdit() {
        ResetState();
    }

    #endregion

    #region Private methods

    private void Update() {
        if (mediator.Current != Contexts.Run)
            return;

        // While paused, playing audio is paused and the button state stays frozen until Run
        // resumes.
        if(scene.Paused) {
            if (_audioSource.isPlaying) _audioSource.Pause();
            return;
        }

        if (cInput.GetMouseButtonDown(0) && Common.PickPartRB(_raycastCamera, buttonRB, 10.0f)) {   // 10m
            _clicking = true;
        }
        // The release is detected even off the button, so dragging away before releasing still
        // ends the click.
        if (cInput.GetMouseButtonUp(0)) {
            _clicking = false;
        }

        if (AlternateMode) {
            // Only a rising edge toggles: _clickingPreviousState holds last frame's click, so
            // holding does not retrigger. E.g. clicks over five frames of F, T, T, F, T toggle the
            // button at frames 2 and 5.
            if (_clicking && !_clickingPreviousState && !IsPressed) {
                PushButtonDown();
                _audioSource.PlayOneShot(pushedIn);
            } else if (_clicking && !_clickingPreviousState && IsPressed) {
                PushButtonUp();
                _audioSource.PlayOneShot(pushedOut);
            }
            if (_clickingPreviousState != _clicking) _clickingPreviousState = _clicking;
        } else {
            // _buttonIsDown mirrors the click, so each press and release plays its sound once.
            if (_clicking && !_buttonIsDown) {
                PushButtonDown();
                _audioSource.PlayOneShot(pushedIn);
            } else if (!_clicking && _buttonIsDown) {
                PushButtonUp();
                _audioSource.PlayOneShot(pushedOut);
            }
        }

        Common.SetEmissiveColor(emissiveRenderer, 0, LightButtonOn ? onColor : offColor);

    }

    private void PushButtonUp() {
        // With a step limit of 1 m, the button snaps to rest in this single call, which runs only
        // on a transition.
        button.transform.localPosition = Vector3.MoveTowards(button.transform.localPosition, _resetPosition, 1.0f);
        IsPressed = _buttonIsDown = false;
    }

    private void PushButtonDown() {
        button.transform.localPosition = Vector3.MoveTowards(button.transform.localPosition, _resetPosition + new Vector3(0.0f, -buttonPressedDelta, 0.0f), 1.0f);
        IsPressed = _buttonIsDown = true;
    }

    public string LabelText {
        get { return label.text; }
        set { label.text = value; }
    }

    #endregion

}
