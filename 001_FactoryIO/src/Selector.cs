/*
 * Simulates a rotary selector switch that the user turns by dragging its button in Run mode. While
 * the button is held, Update projects the cursor onto the plane through the button whose normal is
 * root.right and measures how far that point lies toward root's forward axis. For the active
 * selector type it then starts one clip, forward or backward from its start, middle or end,
 * depending on the current position. In this class the AtPosition flags are written only by
 * ResetState, SetSelectorType and the SetAtPosition methods. SelectorType1, SelectorType2 and
 * SelectorType3 each switch the selector to their type when enabled, turn its position flags into
 * two bit inputs and show those inputs' names on its labels.
 */
using BulletSharp;
using FactoryIO.Scripting;
using UnityEngine;
using Input = UnityEngine.Input;
using UnityEngine.UI;

public class Selector : ComponentIO
{
    public enum SelectorType
    {
        Type1,
        Type2,
        Type3
    }

    public Transform root;
    public Transform button;
    public GameObject type1;
    public GameObject type2;
    public GameObject type3;
    public Text label1;
    public Text label2;
    public AudioClip pushedIn;
    public float animSpeed = 2.0f;
    public float animOffset = 0.001f;

    /// <summary>
    /// Every method in this class that writes these leaves exactly one of the three true, which
    /// keeps the branch pairs in the update methods mutually exclusive.
    /// </summary>
    public bool AtPosition0 { set; get; }
    public bool AtPosition1 { set; get; }
    public bool AtPosition2 { set; get; }

    static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    BtRigidBody _buttonRB;
    Vector3 _resetPosition;
    Quaternion _resetRotation;
    /// <summary>
    /// True from a mouse press on the button until any mouse release or a reset; motion is
    /// constrained only while true.
    /// </summary>
    bool _holding;
    Camera _raycastCamera;
    Animation _anim;
    /// <summary>
    /// Clip names used to index _anim, one clip per selector type.
    /// </summary>
    const string animType1 = "SelectorType1";
    const string animType2 = "SelectorType2";
    const string animType3 = "SelectorType3";
    /// <summary>
    /// Stays Type1 until SetSelectorType is called.
    /// </summary>
    SelectorType _selectorType;
    private AudioSource _audioSource;
    private CursorManager _cursorManager;

    protected override void Awake()
    {
        base.Awake();
        // The camera and cursor manager are found by tag, so the scene needs objects tagged
        // MainCamera and Scripting.
        _raycastCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
        _cursorManager = GameObject.FindWithTag("Scripting").GetComponent<CursorManager>();
        _audioSource = GetComponent<AudioSource>();
        _anim = GetComponent<Animation>();
    }

    void Start()
    {
        _buttonRB = button.GetComponent<BtRigidBody>();
        // This local pose is the rest pose that ResetState restores.
        _resetPosition = button.transform.localPosition;
        _resetRotation = button.transform.localRotation;
        // Reapplies the stored type so visuals and flags match it once the button is cached.
        SetSelectorType(_selectorType);
    }

    void Update()
    {
        if (mediator.Current != Contexts.Run) return;

        if (scene.Paused)
        {
            // Pausing the scene also pauses any click sound mid-play.
            if (_audioSource.isPlaying)
                _audioSource.Pause();
            return;
        }

        // --- Check picking

        if (cInput.GetMouseButtonDown(0) && Common.PickPartRB(_raycastCamera, _buttonRB))
        {
            // Only a press that picks the button's own rigid body starts a drag.
            _holding = true;
            _cursorManager.SetCursor(CursorManager.Cursors.Drag, true);
        }

        if (cInput.GetMouseButtonUp(0))
        {
            // Release is handled on any mouse-up, whether or not a drag was active.
            _holding = false;
            _cursorManager.ReleaseCursor();
        }

        // --- Constrain motion

        if (_holding)
            switch (_selectorType)
            {
                // Each type has its own zones and clip offsets, so the type must match the visual
                // set up by SetSelectorType.
                case SelectorType.Type1:
                    UpdateSelectorType1();
                    break;
                case SelectorType.Type2:
                    UpdateSelectorType2();
                    break;
                case SelectorType.Type3:
                    UpdateSelectorType3();
                    break;
            }
    }

    /// <summary>
    /// Two-position selector: only cursor points above and in front of the root are valid, and the
    /// forward component of the unit direction picks the target.
    /// </summary>
    void UpdateSelectorType1()
    {
        var ray = _raycastCamera.ScreenPointToRay(Input.mousePosition);
        // Plane through the button with normal root.right, the plane the button turns in.
        var plane = new Plane(root.right, button.position);
        if (!plane.Raycast(ray, out var t))
            return;
        var point = root.InverseTransformPoint(ray.GetPoint(t));
        // After normalising, magnitude is 1, or 0 when Unity zeroes a vector too short to
        // normalise, so the 0.05 test rejects only that degenerate case.
        point.Normalize();
        var validPoint = point.y > 0.0f && point.z > 0.0f;
        var magnitude = point.magnitude;
        if (!validPoint || magnitude <= 0.05f) return;
        // The dot with forward is the cosine from root forward: a point at (0, 0.8, 0.6) gives
        // 0.6, and 0.45 marks about 63 degrees.
        var dot = Vector3.Dot(point, Vector3.forward);
        // transform 0 -> 1
        if (dot < 0.45f && !_anim.isPlaying &&
            !AtPosition0 && AtPosition1)
        {
            // No clip starts while another is playing, so a drag cannot restart a move in
            // progress; from position 1 the clip plays backward from just inside its end.
            _anim[animType1].speed = -animSpeed;
            _anim[animType1].time = _anim[animType1].length - animOffset;
            _anim.Play(animType1);
        }

        // transform 1 ->0
        if (dot > 0.45f && !_anim.isPlaying &&
            !AtPosition1 && AtPosition0)
        {
            // From position 0 with the cursor nearer forward, the clip plays forward from just
            // after its start.
            _anim[animType1].speed = animSpeed;
            _anim[animType1].time = 0 + animOffset;
            _anim.Play(animType1);
        }
    }

    /// <summary>
    /// Three-position selector over the upper half plane: a middle zone where |dot| &lt; 0.35,
    /// about 69.5 to 110.5 degrees from forward, and a zone on either side each pick a start point
    /// in the Type2 clip from the current position; a dot of exactly ±0.35 starts nothing.
    /// </summary>
    void UpdateSelectorType2()
    {
        var ray = _raycastCamera.ScreenPointToRay(Input.mousePosition);
        var plane = new Plane(root.right, button.position);
        if (!plane.Raycast(ray, out var t))
            return;
        var point = root.InverseTransformPoint(ray.GetPoint(t));
        point.Normalize();
        var validPoint = point.y > 0.0f;
        var magnitude = point.magnitude;
        if (!validPoint || magnitude <= 0.05f) return;
        var dot = Vector3.Dot(point, Vector3.forward);
        // transform 0 -> 1 -> 0
        if (dot > -0.35f && dot < 0.35f)
        {
            // Middle zone: from position 1 play forward from the start; from position 2 play
            // backward from the end.
            if (!_anim.isPlaying &&
                !AtPosition0 && AtPosition1)
            {
                _anim[animType2].speed = animSpeed;
                _anim[animType2].time = 0 + animOffset;
                _anim.Play(animType2);
            }

            if (!_anim.isPlaying &&
                !AtPosition0 && AtPosition2)
            {
                _anim[animType2].speed = -animSpeed;
                _anim[animType2].time = _anim[animType2].length - animOffset;
                _anim.Play(animType2);
            }
        }

        // transform 1 -> 2/0
        if (dot < -0.35)
        {
            // Back zone: from position 0 play backward from just before the midpoint; from
            // position 2 play backward from the end.
            if (!_anim.isPlaying &&
                !AtPosition1 && AtPosition0)
            {
                _anim[animType2].speed = -animSpeed;
                // Example: with a 2 s clip and animOffset 0.001, playback starts at 0.999 s and
                // runs toward 0.
                _anim[animType2].time = _anim[animType2].length / 2 - animOffset;
                _anim.Play(animType2);
            }

            if (!_anim.isPlaying &&
                !AtPosition1 && AtPosition2)
            {
                _anim[animType2].speed = -animSpeed;
                _anim[animType2].time = _anim[animType2].length -
                                        animOffset;
                _anim.Play(animType2);
            }
        }

        // transform 2 -> 0/1
        if (dot > 0.35f)
        {
            // Forward zone: from position 0 play forward from just after the midpoint; from
            // position 1 play forward from the start.
            if (!_anim.isPlaying &&
                !AtPosition2 && AtPosition0)
            {
                _anim[animType2].speed = animSpeed;
                _anim[animType2].time = _anim[animType2].length / 2 +
                                        animOffset;
                _anim.Play(animType2);
            }

            if (!_anim.isPlaying &&
                !AtPosition2 && AtPosition1)
            {
                _anim[animType2].speed = animSpeed;
                _anim[animType2].time = 0 + animOffset;
                _anim.Play(animType2);
            }
        }
    }

    /// <summary>
    /// Three-position selector whose valid points exclude the lower-back quarter and the y = 0
    /// line; points below the root are forced to z = 1, so they land in the top zone with a dot of
    /// 1.
    /// </summary>
    void UpdateSelectorType3()
    {
        var ray = _raycastCamera.ScreenPointToRay(Input.mousePosition);
        var plane = new Plane(root.right, button.position);
        if (!plane.Raycast(ray, out var t))
            return;
        var point = root.InverseTransformPoint(ray.GetPoint(t));
        point.Normalize();
        var validPoint = point.y > 0.0f || (point.y < 0.0f && point.z > 0.0f);
        var magnitude = point.magnitude;
        if (!validPoint || magnitude <= 0.05f) return;
        if (point.y < 0.0f)
            point.z = 1.0f;
        // Zones are dot < 0, 0.45 to 0.75, and above 0.75 (about 41 degrees); a dot from 0 to
        // 0.45, or exactly 0.45 or 0.75, starts nothing.
        var dot = Vector3.Dot(point, Vector3.forward);
        // transform -1 -> 0
        if (dot < 0.0f)
        {
            // Back zone: from position 1 play backward from just before the middle; from position
            // 2 play backward from the end.
            if (!_anim.isPlaying &&
                !AtPosition0 && AtPosition1)
            {
                _anim[animType3].speed = -animSpeed;
                _anim[animType3].time = _anim[animType3].length / 2 -
                                        animOffset;
                _anim.Play(animType3);
            }

            if (!_anim.isPlaying &&
                !AtPosition0 && AtPosition2)
            {
                _anim[animType3].speed = -animSpeed;
                _anim[animType3].time = _anim[animType3].length - animOffset;
                _anim.Play(animType3);
            }
        }

        // transform 0 -> 1 -> -1
        if (dot > 0.45f && dot < 0.75f)
        {
            // Middle zone: from position 0 play forward from the start; from position 2 play
            // backward from the end.
            if (!_anim.isPlaying && !AtPosition1 && AtPosition0)
            {
                _anim[animType3].speed = animSpeed;
                _anim[animType3].time = 0 + animOffset;
                _anim.Play(animType3);
            }

            if (!_anim.isPlaying && !AtPosition1 && AtPosition2)
            {
                _anim[animType3].speed = -animSpeed;
                _anim[animType3].time = _anim[animType3].length - animOffset;
                _anim.Play(animType3);
            }
        }

        // transform -1 -> 0/1
        if (dot > 0.75f)
        {
            // Top zone: from position 0 play forward from the start; from position 1 play forward
            // from just after the middle.
            if (!_anim.isPlaying &&
                !AtPosition2 && AtPosition0)
            {
                _anim[animType3].speed = animSpeed;
                _anim[animType3].time = 0 + animOffset;
                _anim.Play(animType3);
            }

            if (!_anim.isPlaying &&
                !AtPosition2 && AtPosition1)
            {
                _anim[animType3].speed = animSpeed;
                _anim[animType3].time = _anim[animType3].length / 2 +
                                        animOffset;
                _anim.Play(animType3);
            }
        }
    }

    #region IOBehaviour

    /// <summary>
    /// Restores the button pose cached in Start, selects position 0, drops any drag and silences
    /// audio.
    /// </summary>
    protected override void ResetState()
    {
        button.transform.localPosition = _resetPosition;
        button.transform.localRotation = _resetRotation;
        // Only the Type1 clip state is rewound here, whatever type is active.
        _anim[animType1].speed = animSpeed;
        _anim[animType1].time = 0;
        AtPosition0 = true;
        AtPosition1 = false;
        AtPosition2 = false;
        _holding = false;
        _audioSource.Pause();
        _audioSource.Stop();
    }

    protected override void OnChangeToEdit()
    {
        // Entering Edit mode always snaps the selector back to position 0.
        ResetState();
    }

    #endregion

    /// <summary>
    /// Change the selectorType (Mode)
    /// </summary>
    /// <param name="sType">The type of Selector</param>
    public void SetSelectorType(SelectorType sType)
    {
        // Only the visual object for the chosen type stays active.
        _selectorType = sType;
        type1.SetActive(sType == SelectorType.Type1);
        type2.SetActive(sType == SelectorType.Type2);
        type3.SetActive(sType == SelectorType.Type3);
        switch (_selectorType)
        {
            case SelectorType.Type1:
                _anim[animType1].speed = animSpeed;
                _anim[animType1].time = 0;
                break;
            case SelectorType.Type2:
                // Type2 parks the Type1 clip state at its midpoint; the other types put it at 0.
                _anim[animType1].speed = animSpeed;
                _anim[animType1].time = _anim[animType1].length / 2;
                break;
            case SelectorType.Type3:
                _anim[animType1].speed = animSpeed;
                _anim[animType1].time = 0;
                break;
        }

        // Any type change starts again at position 0.
        AtPosition0 = true;
        AtPosition1 = false;
        AtPosition2 = false;
    }

    /// <summary>
    /// The implementation of AtPosition0 for each Mode
    /// </summary>
    /// <param name="stype">The type of Implementation</param>
    public void SetAtPosition0(SelectorType stype)
    {
        AtPosition0 = true;
        AtPosition1 = false;
        AtPosition2 = false;
        // For Type2, reaching position 0 stops the clip and snaps the button back to its rest
        // rotation.
        if (stype == SelectorType.Type2)
        {
            _anim.Stop();
            button.localRotation = _resetRotation;
        }

        // Each position change plays the pushedIn clip once.
        _audioSource.PlayOneShot(pushedIn);
    }

    /// <summary>
    /// The implementation of AtPosition1 for each Mode
    /// </summary>
    /// <param name="stype">The type of Implementation</param>
    public void SetAtPosition1(SelectorType stype)
    {
        // For Type3, reaching position 1 stops the clip and sets a fixed local rotation of (45,
        // 180, 90) degrees.
        if (stype == SelectorType.Type3)
        {
            _anim.Stop();
            button.localRotation = Quaternion.Euler(new Vector3(45, 180, 90));
        }

        AtPosition0 = false;
        AtPosition1 = true;
        AtPosition2 = false;
        _audioSource.PlayOneShot(pushedIn);
    }

    /// <summary>
    /// The implementation of AtPosition2 for each Mode
    /// </summary>
    /// <param name="stype">The type of Implementation</param>
    public void SetAtPosition2(SelectorType stype)
    {
        // Position 2 changes only the flags and sound; any playing clip is left to finish.
        AtPosition0 = false;
        AtPosition1 = false;
        AtPosition2 = true;
        _audioSource.PlayOneShot(pushedIn);
    }
}

/// <summary>
/// Two-position operating mode: State0 mirrors position 0 and the default input mirrors position 1.
/// </summary>
public class SelectorType1 : OperatingMode
{
    private Selector _selector;
    public Transform state0Anchor;

    BitInput _state0 = new BitInput("$C_Selector_OM_State0");
    BitInput _state1 = new BitInput("$C_Selector_OM_State1");

    protected override void Awake()
    {
        base.Awake();
        _selector = GetComponent<Selector>();

        // The inherited anchor carries _state1; state0Anchor carries _state0.
        CreateGroupIO("Default", anchor, _state1);
        CreateGroupIO("State0", state0Anchor, _state0);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Enabling this mode switches the selector to Type1 and then refreshes its labels.
        _selector.SetSelectorType(Selector.SelectorType.Type1);
        OnIONamesChanged();
    }

    private void Update()
    {
        _state0.Value = _selector.AtPosition0;
        _state1.Value = _selector.AtPosition1;
    }

    protected override void OnIONamesChanged()
    {
        base.OnIONamesChanged();

        // label1 shows _state0's name and label2 shows _state1's, rewritten whenever IO names
        // change.
        _selector.label1.text = $"{_state0.Name}";
        _selector.label2.text = $"{_state1.Name}";
    }
}

/// <summary>
/// Maps positions 1 and 2 to the two inputs, so position 0 reads both false.
/// </summary>
public class SelectorType2 : OperatingMode
{
    private Selector _selector;
    public Transform state0Anchor;

    BitInput _state0 = new BitInput("$C_Selector_OM_State1");
    BitInput _state1 = new BitInput("$C_Selector_OM_State2");

    protected override void Awake()
    {
        base.Awake();
        _selector = GetComponent<Selector>();

        CreateGroupIO("Default", anchor, _state1);
        CreateGroupIO("State0", state0Anchor, _state0);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        _selector.SetSelectorType(Selector.SelectorType.Type2);
        OnIONamesChanged();
    }

    private void Update()
    {
        // Position 0 gives (false, false), position 1 gives (true, false), position 2 gives
        // (false, true).
        _state0.Value = _selector.AtPosition1;
        _state1.Value = _selector.AtPosition2;
    }

    protected override void OnIONamesChanged()
    {
        base.OnIONamesChanged();

        _selector.label1.text = $"{_state0.Name}";
        _selector.label2.text = $"{_state1.Name}";
    }
}

/// <summary>
/// Maps positions cumulatively, so position 2 sets both inputs.
/// </summary>
public class SelectorType3 : OperatingMode
{
    private Selector _selector;
    public Transform state0Anchor;

    BitInput _state0 = new BitInput("$C_Selector_OM_State1");
    BitInput _state1 = new BitInput("$C_Selector_OM_State2");

    protected override void Awake()
    {
        base.Awake();
        _selector = GetComponent<Selector>();

        CreateGroupIO("Default", anchor, _state1);
        CreateGroupIO("State0", state0Anchor, _state0);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        _selector.SetSelectorType(Selector.SelectorType.Type3);
        OnIONamesChanged();
    }

    private void Update()
    {
        // Position 0 gives (false, false), position 1 gives (true, false), position 2 gives (true,
        // true).
        _state0.Value = _selector.AtPosition1 || _selector.AtPosition2;
        _state1.Value = _selector.AtPosition2;
    }

    protected override void OnIONamesChanged()
    {
        base.OnIONamesChanged();

        _selector.label1.text = $"{_state0.Name}";
        _selector.label2.text = $"{_state1.Name}";
    }
}
