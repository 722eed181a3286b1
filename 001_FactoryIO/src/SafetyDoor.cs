/*
 * Lets the user open a hinged safety door by clicking it during Run. A click on the closed door
 * turns the hinge servo off so the door swings free, plays the open clip and flags opening for one
 * second through an invoked EndOpening. Once that flag clears, a door swinging back below a hinge
 * angle of 0.1 re-engages the servo and plays the close clip. Closed is computed separately each
 * frame as a hinge angle under 5 degrees.
 */
using UnityEngine;
using Object = UnityEngine.Object;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

#region Class Documentation
/// <summary>
/// Behavior for the opening and closing doors of the Safety Fence
/// </summary>
#endregion
public class SafetyDoor : ComponentIO 
{
	private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    #region Variables

    #region From Inspector
    public Transform doorTransform;
    public BtHingeConstraint hinge;
	public BtRigidBody doorRB;

    public AudioClip openClip;
    public AudioClip closeClip;

    #endregion

    #region Internal
    public bool Closed { get; set; }

    private RBState _idleState;
    private bool _isClosed = true;
   
    private float _audioPitchVal;
    private Camera _raycastCamera;
    protected override NumberSequence InstanceNumbers { get { return s_instanceNumbers; } }
	private bool _isOpening;
	AudioSource _audioSource;
    #endregion

    #endregion

    private void EndOpening()
	{
		_isOpening = false;
	}

	#region MonoBehavior

	private void Start()
    {
        _audioPitchVal = GetComponent<AudioSource>().pitch;
        // Clicks are picked with the camera on the object tagged MainCamera.
        _raycastCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
		_audioSource = GetComponent<AudioSource>();
    }


	protected override void OnChangeToEdit()
	{
		ResetState();
	}

	protected override void OnChangeToRun()
	{
		// Captures the door pose at run start; ResetState applies it, so a run must start before
		// any reset.
		_idleState = new RBState(doorTransform);
	}


	protected override void ResetState()
	{
		if (IsInvoking("EndOpening")) CancelInvoke("EndOpening");

		_isClosed = true;
		_isOpening = false;

        hinge.useServo = true;
        _idleState.Apply(doorRB, doorTransform);

		if (_audioSource.isPlaying)
		{
			_audioSource.Pause();
			_audioSource.Stop();
		}
	}

    private void Update()
    {
        if (mediator.Current != Contexts.Run)
            return;

        if (scene.Paused)
        {
            if (_audioSource.isPlaying)
                _audioSource.Pause();
            
            return;
        }
        
        // HingeAngle is converted from radians here, while the close test below compares the raw
        // value with 0.1.
        Closed = Mathf.Rad2Deg * hinge.Constraint.HingeAngle < 5f;

        if (cInput.GetMouseButtonDown(0) && _isClosed && Common.PickPartRB(_raycastCamera, doorRB, 100))
        {
            hinge.useServo = false;
            _isClosed = false;
            _isOpening = true;

			// For one second the close branch is held off while the door still sits near its
			// closed angle.
			if (!IsInvoking("EndOpening")) Invoke("EndOpening", 1);

			_audioSource.PlayOneShot(openClip);
        }
        else if (!_isClosed && !_isOpening && doorRB.RigidBody.AngularVelocity.Y < 0 && hinge.Constraint.HingeAngle < 0.1f)
        {
            _isClosed = true;
            hinge.useServo = true;

			_audioSource.PlayOneShot(closeClip);
        }

		// Pitch follows simulation speed.
		_audioSource.pitch = _audioPitchVal * Time.timeScale;
    }

    #endregion

}
