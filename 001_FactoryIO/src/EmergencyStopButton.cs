/*
 * Simulates a latching emergency stop. In Run mode, when not paused, a left click on the button's
 * rigid body within 10 m toggles Locked and plays the matching sound. Each frame the button then
 * moves toward its rest position or pressed-in depth. Operating modes read Locked as the shared
 * state. ResetState restores the start-up pose and clears Locked; it runs on the switch to Edit.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmergencyStopButton : ComponentIO {

    public Transform    buttonAxis;
    public Transform    button;
    public AudioClip    lockingSound;
    public AudioClip    unlockingSound;
    public Text         label;

    public float        buttonPressedDelta = 0.01f;     //[m]
    public float        unlockAngle = 50.0f;            //[deg]

    public bool             Locked { get; set; }

    private Vector3         _resetPosition;
    private Quaternion      _resetRotation;

    private BtRigidBody     _buttonRB;
    private Camera          _raycastCamera;

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    #region Message

    /// <summary>
    /// The rest pose cached here is what ResetState restores and what the pressed depth is measured
    /// from.
    /// </summary>
    private void Start() {
        _buttonRB = button.GetComponent<BtRigidBody>();
        _resetPosition = button.transform.localPosition;
        _resetRotation = button.transform.localRotation;
        _raycastCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
    }

    #endregion

    #region Protected instance methods

    protected override void ResetState() {
        button.transform.localPosition = _resetPosition;
        button.transform.localRotation = _resetRotation;
        Locked = false;
    }

    protected override void OnChangeToEdit() {
        ResetState();
    }

    #endregion

    #region Private methods

    private void Update() {
        if (mediator.Current != Contexts.Run)
            return;

        if (scene.Paused)
            return;

        if (cInput.GetMouseButtonDown(0) && Common.PickPartRB(_raycastCamera, _buttonRB, 10.0f)) {    // 10m

            Locked = !Locked;                                           // Plant Locked signal
            GetComponent<AudioSource>().PlayOneShot(Locked ? lockingSound : unlockingSound);
            // On unlocking, the cap turns 60 degrees about its local Y axis. Only ResetState
            // restores the rotation, so repeated unlocks add up.
            if (!Locked)
                button.Rotate(0.0f, -60.0f, 0.0f, Space.Self);
        }

        // When locked, the target is the rest position lowered by buttonPressedDelta (0.01 m)
        // along local up. A step limit of 1.0 reaches any target closer than 1 m in one frame.
        Vector3 target = _resetPosition + (Locked ? -buttonPressedDelta * Vector3.up : Vector3.zero);
        button.transform.localPosition = Vector3.MoveTowards(button.transform.localPosition, target, 1.0f);
    }

    public string LabelText {
        get { return label.text; }
        set { label.text = value; }
    }

    #endregion

    #region Private Data

    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    #endregion

}
