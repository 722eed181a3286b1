/*
 * Switches the simulation between edit and run by enabling one of the sibling EditContext and
 * RunContext components and disabling the other, then updating UI, Scene and camera. Start sets
 * Current to Run before calling SetEditContext so its guard does not return early, which makes
 * edit the startup context. A run-mode-only permission from the Instructor forces run after a
 * short frame delay. SwitchedToRun and SwitchedToEdit fire only when the context really changes.
 */
using UnityEngine;
using FactoryIO.Scripting;

/// <summary>
/// Mediator for the different contexts of the simulation (edit and run)
/// </summary>
public class ContextMediator : MonoBehaviour
{
    public Contexts Current { get; private set; }

    public FioEvent<ContextMediator> SwitchedToRun = new FioEvent<ContextMediator>();
    public FioEvent<ContextMediator> SwitchedToEdit = new FioEvent<ContextMediator>();

    private Instructor _instructor;
    private CameraManager _cameraManager;
    private UI _ui;
    private Console _console;
    private bool _toChangeRunModeOnly;
    /// <summary>
    /// LateUpdate increments the counter before comparing with &gt;, so with 3 the switch to run
    /// happens on the fourth LateUpdate after the flag is set.
    /// </summary>
    private int _rmoUpdateToSkip = 3;
    private int _rmoUpdateSkipped;

    private Scene _scene;

    private EditContext _editContext;
    private RunContext _runContext;

    private void Awake()
    {
        _instructor = GetComponent<Instructor>();
        _cameraManager = GetComponent<CameraManager>();
        _ui = GetComponent<UI>();
        _console = GetComponent<Console>();
        _scene = GetComponent<Scene>();

        _editContext = GetComponent<EditContext>();
        _runContext = GetComponent<RunContext>();

        _instructor.OnPermissionsChanged += OnInstructorPermissionsChanged;
    }

    private void Start()
    {
        Current = Contexts.Run;
        SetEditContext();
    }

    private void Update()
    {
        // While the camera is locked, neither the edit_run key nor the console key is read.
        if (_cameraManager.LockCamera)
        {
            return;
        }

        if (cInput.GetKeyDown("edit_run"))
        {
            SwitchRunEditContext();
        }

        if (cInput.GetKeyDown("console"))
        {
            ShowConsole();
        }
    }

    private void LateUpdate()
    {
        if (!_toChangeRunModeOnly)
        {
            return;
        }

        _rmoUpdateSkipped++;
        if (_rmoUpdateSkipped > _rmoUpdateToSkip)
        {
            _toChangeRunModeOnly = false;
            _rmoUpdateSkipped = 0;

            SetRunContext();
        }
    }

    private void OnDestroy()
    {
        // Unity's bool conversion skips unsubscribing when the Instructor has already been
        // destroyed.
        if (_instructor)
        {
            _instructor.OnPermissionsChanged -= OnInstructorPermissionsChanged;
        }
    }

    private void OnInstructorPermissionsChanged(Instructor sender, bool onOpen)
    {
        // When onOpen is false, the edit context locks parts according to the sender's
        // LockCurrentParts. A run-mode-only permission only sets a flag that LateUpdate acts on.
        if (!onOpen)
            GetComponent<EditContext>().LockCurrentComponents(sender.LockCurrentParts);
        if (sender.RunModeOnly)
        {
            _toChangeRunModeOnly = true;
        }
    }

    /// <summary>
    /// Switches progressively the context to edit context
    /// </summary>
    public void SetEditContext()
    {
        // This runs before the guard, so unregistered objects are destroyed even when edit is
        // already current.
        _editContext.DestroyUnregistered();
        if (Current == Contexts.Edit)
        {
            return;
        }
        Current = Contexts.Edit;

        _editContext.enabled = true;
        _editContext.SwitchToEdit();
        _runContext.enabled = false;
        _runContext.ElapsedTime = 0;

        _ui.SwitchToEdit();
        // Edit unpauses the scene and stops applying time scale; SetRunContext passes the Scene's
        // own Paused and ApplyTimeScale values back in to restore them.
        _scene.PauseScene(false);
        _scene.SetApplyTimeScale(false);
        _cameraManager.CurrentCameraModel.CancelFollow();
        SwitchedToEdit?.Invoke(this);
    }

    /// <summary>
    /// Switches progressively the context to run context
    /// </summary>
    public void SetRunContext()
    {
        if (Current == Contexts.Run)
        {
            return;
        }
        Current = Contexts.Run;

        _editContext.SwitchToRun();
        _editContext.enabled = false;
        _runContext.ElapsedTime = 0;
        _runContext.enabled = true;

        _ui.SwitchToRun();
        _scene.PauseScene(_scene.Paused);
        _scene.SetApplyTimeScale(_scene.ApplyTimeScale);

        SwitchedToRun?.Invoke(this);
    }

    public void SwitchRunEditContext()
    {
        // From run, edit is entered only without run-mode-only; every other case calls
        // SetRunContext, which does nothing when run is already current.
        if (Current == Contexts.Run && !_instructor.RunModeOnly)
        {
            SetEditContext();
            return;
        }
        SetRunContext();
    }

    public void ShowConsole()
    {
        _console.Show();
    }

    public void HideConsole()
    {
        _console.Hide();
    }
}
