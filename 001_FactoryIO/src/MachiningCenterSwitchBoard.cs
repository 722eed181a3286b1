/*
 * Turns the machining center's operator panel into a clickable, lit control board. Each frame
 * while the scripting context is Run, Update polls the start, reset and stop push buttons and the
 * latching emergency button through mouse picks. It sends the highest-priority pressed button to
 * MachiningCenter as a command, then sets the button lights and the green, yellow and red status
 * lamps from the machine's command state, error code and busy flag. Start captures each button's
 * rest pose and the renderers that Update and Reset recolour, so Reset depends on Start having
 * run.
 */
using UnityEngine;
using FactoryIO;
using FactoryIO.Scripting;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Assertions;

[RequireComponent(typeof(MachiningCenter))]
[RequireComponent(typeof(MachiningCenterRobot))]
public class MachiningCenterSwitchBoard : MonoBehaviour
{
    // Parte do painel para controle luminoso

    public Color greenOn = new Color(63, 255, 0, 255) / 255;
    public Color yellowOn = new Color(255, 239, 0, 255) / 255;
    public Color redOn = new Color(255, 0, 0, 255) / 255;
    public Color lightOff = new Color(000, 000, 000, 255) / 255;
    /// <summary>
    /// Material slots on emissiveRenderer1 that hold the three status lamps; Update and Reset pass
    /// these indices to Common.SetEmissiveColor.
    /// </summary>
    public int greenMatIndex = 5;
    public int yellowMatIndex = 6;
    public int redMatIndex = 4;

    public Transform startButton;
    /// <summary>
    /// Each button's off colour is a dimmer shade of its on colour, so an unlit button still shows
    /// its hue.
    /// </summary>
    public Color startOnColor = new Color(000, 255, 1, 255) / 255;
    public Color startOffColor = new Color(000, 90, 1, 255) / 255;
    public Renderer emissiveRenderer1;

    public Transform resetButton;
    public Color resetOnColor = new Color(255, 239, 0, 255) / 255;
    public Color resetOffColor = new Color(090, 084, 0, 255) / 255;

    public Transform stopButton;
    public Color stopOnColor = new Color(255, 000, 000, 255) / 255;
    public Color stopOffColor = new Color(090, 000, 000, 255) / 255;


    public Text startLabel;
    public Text stopLabel;
    public Text resetLabel;
    public Text emergencyLabel;

    public Text StartLabel { get { return startLabel; } }
    public Text ResetLabel { get { return resetLabel; } }
    public Text StopLabel { get { return stopLabel; } }
    public Text EmergencyLabel { get { return emergencyLabel; } }

    /// <summary>
    /// Recomputed from the command state on every Run frame; Reset clears them.
    /// </summary>
    public bool StartButtonLight { get; set; }
    public bool StopButtonLight { get; set; }
    public bool ResetButtonLight { get; set; }
    /// <summary>
    /// After each Update exactly one status flag is true: red alone on error, otherwise green when
    /// idle or yellow when busy.
    /// </summary>
    public bool VisualStatusRedOn { get; set; }
    public bool VisualStatusGreenOn { get; set; }
    public bool VisualStatusYellowOn { get; set; }
    /// <summary>
    /// True from the frame a mouse-down pick hits the button until the next mouse-up.
    /// </summary>
    public bool StartIsPressed {get {return _startIsPressed;}}
    public bool StopIsPressed {get {return _stopIsPressed;}}
    public bool ResetIsPressed {get {return _resetIsPressed;}}

    static readonly int s_emissiveColorID = Shader.PropertyToID("_EmissiveColor");

    private ContextMediator _mediator;
    private Scene _scene;
    private MachiningCenter _machiningCenter;

    private BtRigidBody _startButtonRB;
    private Vector3 _startButtonResetPosition;
    private Quaternion _startButtonResetRotation;
    /// <summary>
    /// For each push button, _clickingX is set by a mouse-down pick and cleared by any mouse-up,
    /// while _xButtonIsDown keeps the press from repeating each frame and _xIsPressed is what
    /// Update reads.
    /// </summary>
    private bool _clickingStart = false;
    private bool _startButtonIsDown = false;
    private bool _startIsPressed = false;
    private Renderer _startEmissiveRenderer;

    private BtRigidBody _resetButtonRB;
    private Vector3 _resetButtonResetPosition;
    private Quaternion _resetButtonResetRotation;
    private bool _clickingReset = false;
    private bool _resetButtonIsDown = false;
    private bool _resetIsPressed = false;
    private Renderer _resetEmissiveRenderer;

    private BtRigidBody _stopButtonRB;
    private Vector3 _stopButtonResetPosition;
    private Quaternion _stopButtonResetRotation;
    private bool _clickingStop = false;
    private bool _stopButtonIsDown = false;
    private bool _stopIsPressed = false;
    private Renderer _stopEmissiveRenderer;

    public Transform emergencyButton;
    private BtRigidBody _emergencyButtonRB;
    private Vector3 _emergencyButtonResetPosition;
    private Quaternion _emergencyButtonResetRotation;
    /// <summary>
    /// Flipped by each click rather than held, so the emergency state lasts until the next click or
    /// Reset.
    /// </summary>
    private bool _emergencyButtonLocked = false;
    /// <summary>
    /// Local Y distance a pressed button sinks below its rest position.
    /// </summary>
    public float buttonPressedDelta = 0.005f;
    public bool EmergencyIsPressed { get { return _emergencyButtonLocked; } }

    // Audio de pressionar o botao
    public AudioSource pushButtonsAudio;
    public AudioClip pushedIn;
    public AudioClip pushedOut;
    public AudioClip lockingSound;
    public AudioClip unlockingSound;

    private Camera _raycastCamera;

    /// <summary>
    /// The rigid bodies sit on each button's parent, and rest poses are taken in local space so
    /// Reset and button release can return to them.
    /// </summary>
    void Start()
    {
        var scriptingGo = GameObject.FindWithTag("Scripting");
        _mediator = scriptingGo.GetComponent<ContextMediator>();
        _scene = scriptingGo.GetComponent<Scene>();

        _machiningCenter = GetComponent<MachiningCenter>();

        _startButtonRB = startButton.parent.GetComponent<BtRigidBody>();
        _startButtonResetPosition = startButton.localPosition;
        _startButtonResetRotation = startButton.localRotation;

        _resetButtonRB = resetButton.parent.GetComponent<BtRigidBody>();
        _resetButtonResetPosition = resetButton.localPosition;
        _resetButtonResetRotation = resetButton.localRotation;

        _stopButtonRB = stopButton.parent.GetComponent<BtRigidBody>();
        _stopButtonResetPosition = stopButton.localPosition;
        _stopButtonResetRotation = stopButton.localRotation;

        _emergencyButtonRB = emergencyButton.parent.GetComponent<BtRigidBody>();
        _emergencyButtonResetPosition = emergencyButton.localPosition;
        _emergencyButtonResetRotation = emergencyButton.localRotation;

        // GetComponentInChildren also checks the button itself, so the first Renderer on it or
        // below carries its light, always on material index 0.
        _startEmissiveRenderer = startButton.GetComponentInChildren<Renderer>();
        _resetEmissiveRenderer = resetButton.GetComponentInChildren<Renderer>();
        _stopEmissiveRenderer = stopButton.GetComponentInChildren<Renderer>();

        Common.SetEmissiveColor(_startEmissiveRenderer, 0, startOffColor);
        Common.SetEmissiveColor(_resetEmissiveRenderer, 0, resetOffColor);
        Common.SetEmissiveColor(_stopEmissiveRenderer, 0, stopOffColor);

        _raycastCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
    }

    public void Reset()
    {
        // reset lamps
        Common.SetEmissiveColor(emissiveRenderer1, greenMatIndex, lightOff);
        Common.SetEmissiveColor(emissiveRenderer1, yellowMatIndex, lightOff);
        Common.SetEmissiveColor(emissiveRenderer1, redMatIndex, lightOff);
        VisualStatusRedOn = VisualStatusGreenOn = VisualStatusYellowOn = false;

        // reset buttons
        startButton.localPosition = _startButtonResetPosition;
        startButton.localRotation = _startButtonResetRotation;
        StartButtonLight = _startIsPressed = _startButtonIsDown = false;

        resetButton.localPosition = _resetButtonResetPosition;
        resetButton.localRotation = _resetButtonResetRotation;
        ResetButtonLight = _resetIsPressed = _resetButtonIsDown = false;

        stopButton.localPosition = _stopButtonResetPosition;
        stopButton.localRotation = _stopButtonResetRotation;
        StopButtonLight = _stopIsPressed = _stopButtonIsDown = false;

        emergencyButton.localPosition = _emergencyButtonResetPosition;
        emergencyButton.localRotation = _emergencyButtonResetRotation;
        // Restoring the captured rotation also undoes the -60 degree turns that
        // CheckEmergencyButton adds on each unlock.
        _emergencyButtonLocked = false;

        // reset panel lights
        Common.SetEmissiveColor(_startEmissiveRenderer, 0, startOffColor);
        Common.SetEmissiveColor(_resetEmissiveRenderer, 0, resetOffColor);
        Common.SetEmissiveColor(_stopEmissiveRenderer, 0, stopOffColor);

        // reset sound
        if (pushButtonsAudio.isPlaying)
        {
            pushButtonsAudio.Pause();
            pushButtonsAudio.Stop();
        }
    }

    void Update()
    {
        // Outside Run the panel reads no input and redraws nothing, so the last lights stay as
        // they were.
        if (_mediator.Current != Contexts.Run)
            return;

        // The three push buttons share one routine, and each passes its own fields by ref so its
        // click and down state stay separate.
        CheckPushButton(_startButtonRB, startButton, _startButtonResetPosition, ref _clickingStart, ref _startIsPressed, ref _startButtonIsDown);
        CheckPushButton(_resetButtonRB, resetButton, _resetButtonResetPosition, ref _clickingReset, ref _resetIsPressed, ref _resetButtonIsDown);
        CheckPushButton(_stopButtonRB, stopButton, _stopButtonResetPosition, ref _clickingStop, ref _stopIsPressed, ref _stopButtonIsDown);
        CheckEmergencyButton();

        // Emergency overrides reset, reset overrides stop, stop overrides start; with stop and
        // start both held, only CommandStop is sent, and with nothing pressed no command goes out
        // this frame.
        if (EmergencyIsPressed)
            _machiningCenter.CommandEmergency();
        else if (ResetIsPressed)
            _machiningCenter.CommandReset();
        else if (StopIsPressed)
            _machiningCenter.CommandStop();
        else if (StartIsPressed)
            _machiningCenter.CommandStart();

        // Start lights while stopped, stop lights while started, and reset stays lit in every
        // state except Reset.
        var commandState = _machiningCenter.CurrentCommandState;
        StartButtonLight = commandState == MachiningCenter.CommandState.Stop;
        ResetButtonLight = commandState != MachiningCenter.CommandState.Reset;
        StopButtonLight = commandState == MachiningCenter.CommandState.Start;

        var noError = _machiningCenter.CurrentErrorCode == MachiningCenter.ErrorCode.None;
        VisualStatusGreenOn = noError && !_machiningCenter.IsBusy;
        VisualStatusYellowOn = noError && _machiningCenter.IsBusy;
        VisualStatusRedOn = !noError;

        Common.SetEmissiveColor(emissiveRenderer1, greenMatIndex, VisualStatusGreenOn ? greenOn : lightOff);
        Common.SetEmissiveColor(emissiveRenderer1, yellowMatIndex, VisualStatusYellowOn ? yellowOn : lightOff);
        Common.SetEmissiveColor(emissiveRenderer1, redMatIndex, VisualStatusRedOn ? redOn : lightOff);

        Common.SetEmissiveColor(_startEmissiveRenderer, 0,
            StartButtonLight ? startOnColor : startOffColor);
        Common.SetEmissiveColor(_resetEmissiveRenderer, 0,
            ResetButtonLight ? resetOnColor : resetOffColor);
        Common.SetEmissiveColor(_stopEmissiveRenderer, 0,
            StopButtonLight ? stopOnColor : stopOffColor);
    }

    /// <summary>
    /// Models a momentary button that goes down on the frame a mouse-down pick hits its rigid body
    /// and comes up on the first mouse-up anywhere. A MoveTowards step of 1 far exceeds
    /// buttonPressedDelta, so a rest y of 0.1 jumps straight to 0.095.
    /// </summary>
    private void CheckPushButton(BtRigidBody buttonRB, Transform buttonT, Vector3 buttonResetPosition,
        ref bool clickingButton, ref bool buttonIsPressed, ref bool buttonIsDown)
    {
        if (cInput.GetMouseButtonDown(0) && Common.PickPartRB(_raycastCamera, buttonRB, 10f))
            clickingButton = true;

        if (cInput.GetMouseButtonUp(0))
            clickingButton = false;

        // The down flag makes press and release act once per transition, so each sound plays once
        // instead of on every held frame.
        if (clickingButton && !buttonIsDown)
        {
            buttonT.localPosition = Vector3.MoveTowards(buttonT.localPosition,
                buttonResetPosition + new Vector3(0, -buttonPressedDelta, 0),
                1f);
            buttonIsPressed = true;
            buttonIsDown = true;
            pushButtonsAudio.PlayOneShot(pushedIn);
        }
        else if (!clickingButton & buttonIsDown)
        {
            buttonT.localPosition = Vector3.MoveTowards(buttonT.localPosition, buttonResetPosition, 1f);
            buttonIsPressed = false;
            buttonIsDown = false;
            pushButtonsAudio.PlayOneShot(pushedOut);
        }
    }

    /// <summary>
    /// Latching button: each click on it flips the lock and plays the lock or unlock sound, and
    /// unlocking also turns it -60 degrees about world Y.
    /// </summary>
    private void CheckEmergencyButton()
    {
        if (cInput.GetMouseButtonDown(0) && Common.PickPartRB(_raycastCamera, _emergencyButtonRB, 10f))
        {
            _emergencyButtonLocked = !_emergencyButtonLocked;
            pushButtonsAudio.PlayOneShot(_emergencyButtonLocked ? lockingSound : unlockingSound);
            if (!_emergencyButtonLocked)
                emergencyButton.Rotate(0, -60, 0, Space.World);
        }
        // Every frame the position is pulled toward rest, or toward rest lowered by
        // buttonPressedDelta while locked, and a step of 1 gets there in one frame.
        var buttonResetPosition = _emergencyButtonResetPosition +
            (_emergencyButtonLocked ? new Vector3(0, -buttonPressedDelta, 0) : Vector3.zero);
        emergencyButton.transform.localPosition = Vector3.MoveTowards(
            emergencyButton.transform.localPosition, 
            buttonResetPosition, 1f);
    }
}
