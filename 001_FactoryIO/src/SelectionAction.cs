/*
 * Turns mouse input into selection and tool commands on the edit context's command holder, using
 * two states. The wait state handles clicks, context-menu clicks and tool drags, and a rectangle
 * state handles box selection. Update and OnGUI forward to the current state, but only while no
 * command is executing. SetWaitForActionState and SetRectSelectState swap the state and call its
 * Start. The _validClick field is shared between the two states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Input = UnityEngine.Input;
using FactoryIO.Scripting;

public class SelectionAction : MonoBehaviour
{
    UIProxy _uiProxy;
    CameraProxy _cameraProxy;

    WaitForActionState _waitForActionState;
    RectSelectState _rectState;
    State _currentState;
    public GUIStyle style;

    /// <summary>
    /// Set when a left press begins a selection in the wait state and cleared when a rectangle
    /// finishes. The wait state switches to rectangle selection only while this is set.
    /// </summary>
    bool _validClick;
    Camera _raycastCamera;

    private EditContext EditContext { get; set; }

    void Awake()
    {
        var go = GameObject.FindWithTag("Scripting");
        this.EditContext = go.GetComponent<EditContext>();
        _raycastCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
        _uiProxy = new UIProxy(go.GetComponent<UI>());
        _cameraProxy = new CameraProxy(go.GetComponent<CameraManager>());
        _waitForActionState = new WaitForActionState(this);
        _rectState = new RectSelectState(this);
        _currentState = _waitForActionState;

        // OnGUI draws only with explicit rectangles, so Unity's layout pass is switched off.
        useGUILayout = false;
    }

    void Update()
    {
        // Input is ignored while a command runs, so no state can advance or queue commands
        // mid-execution.
        if (this.EditContext.CommandHolder.Executing)
        {
            return;
        }

        _currentState.Update();
    }
    void OnGUI()
    {
        if (this.EditContext.CommandHolder.Executing)
        {
            return;
        }

        _currentState.OnGUI();
    }

    public void SetWaitForActionState()
    {
        _currentState = _waitForActionState;
        _currentState.Start();
    }

    public void SetRectSelectState()
    {
        _currentState = _rectState;
        _currentState.Start();
    }

    abstract class State
    {
        protected SelectionAction _context;

        public abstract void Update();

        public State(SelectionAction context)
        {
            _context = context;
        }

        public virtual void Start() { }
        public virtual void OnGUI() { }
    }

    class WaitForActionState : State
    {
        Vector3 _initialMousePosition;
        /// <summary>
        /// Starts true so that holding the left button cannot open a rectangle before any left
        /// press has been ray-cast.
        /// </summary>
        bool _hitAny = true;

        /// <summary>
        /// Compared against a squared pixel distance, so a right click counts as a click if the
        /// mouse moves less than about 3.2 pixels.
        /// </summary>
        readonly float _mouseDragThreshold = 10;

        public WaitForActionState(SelectionAction context) : base(context) { }

        public override void Update()
        {
            if (_context._cameraProxy.waiting_to_follow
                || _context._uiProxy.window_opened
                || Console.IsMouseHover)
            {
                return;
            }

            var ray = _context._raycastCamera.ScreenPointToRay(Input.mousePosition);

            // The right-press position is stored so the right release can tell a click from a
            // camera drag.
            if (cInput.GetMouseButtonDownHT(1))
            {
                _context._uiProxy.hide_context_menu();
                _initialMousePosition = Input.mousePosition;
            }

            if (cInput.GetMouseButtonDownHT(0))
            {
                _context._uiProxy.hide_context_menu();
            }

            // A modifier plus a left press queues a multi-select and returns, which skips the
            // single-select branch below.
            if ((cInput.GetKeyHT("multi_select") || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && cInput.GetMouseButtonDownHT(0))
            {
                _context.EditContext.CommandHolder.AddCommand(new MultiSelectCommand(_context.EditContext));
                return;
            }

            if (cInput.GetMouseButtonDownHT(0) && !cInput.GetKey("duplicate"))
            {
                //start select:
                _context._validClick = true;
                BulletLite.BtClosestRayCallbackLazy rayCallback;
                // Casts up to 100 units against selectable bodies. A hit on one of the three tool
                // gizmos starts that tool's drag command, and any other hit selects the body's
                // parent voxel object. A miss is remembered in _hitAny so that a continued drag
                // becomes a rectangle.
                _hitAny = BulletLite.RayCastLazy(ray, out rayCallback, 100f, BtCollisionFilterMasks.Selectable, BtCollisionFilterGroups.RayCast);
                if (_hitAny)
                {
                    var rb = rayCallback.BtRigidBody;
                    if (rb == _context.EditContext.FineRotationTool.RB)
                    {
                        _context.EditContext.CommandHolder.AddCommand(new FreeFineRotateCommand(_context.EditContext));
                    }
                    else if (rb == _context.EditContext.FinePositionTool.RB)
                    {
                        _context.EditContext.CommandHolder.AddCommand(new FreeFinePositionCommand(_context.EditContext));
                    }
                    else if (rb == _context.EditContext.SensorRangeTool.RB)
                    {
                        _context.EditContext.CommandHolder.AddCommand(new FreeSensorRangeCommand(_context.EditContext));
                    }
                    else
                    {
                        var vc = rb.ParentVoxelObject;
                        _context.EditContext.CommandHolder.AddCommand(new SingleSelectCommand(_context.EditContext, vc, true));
                    }
                }
            }
            else if (cInput.GetMouseButtonHT(0) && !_hitAny && _context._validClick)
            {
                // This is reached on the frame after a left press that hit nothing. Start records
                // the mouse position at that point as the fixed corner.
                _context.SetRectSelectState();
            }
            else if (cInput.GetMouseButtonUp(1))
            {
                // A right release within the drag threshold acts as a click. On a gizmo it opens
                // the context menu, and on an object it selects instantly and then opens the menu
                // if that object is selected and unlocked. Releasing over nothing closes the menu.
                BulletLite.BtClosestRayCallbackLazy rayCallback;
                if (BulletLite.RayCastLazy(ray, out rayCallback, 100f, BtCollisionFilterMasks.Selectable, BtCollisionFilterGroups.RayCast))
                {
                    if (Vector3.SqrMagnitude(Input.mousePosition - _initialMousePosition) < _mouseDragThreshold)
                    {
                        var rb = rayCallback.BtRigidBody;
                        if (rb.gameObject == _context.EditContext.FineRotationTool.gameObject ||
                           rb.gameObject == _context.EditContext.FinePositionTool.gameObject)
                        {
                            _context._uiProxy.show_context_menu();
                            return;
                        }

                        var vc = rb.ParentVoxelObject;
                        _context.EditContext.CommandHolder.AddCommand(new InstantaneousSelectCommand(_context.EditContext, vc, false));
                        if (_context.EditContext.SelectionList.Contains(vc) && !vc.IsLocked)
                        {
                            _context._uiProxy.show_context_menu();
                            return;
                        }
                    }
                }
                else
                {
                    _context._uiProxy.hide_context_menu();
                }
            }
        }
    }

    class RectSelectState : State
    {
        /// <summary>
        /// Corners are kept in GUI coordinates, where y is flipped with Screen.height because mouse
        /// input measures y from the bottom.
        /// </summary>
        Vector2 _start;
        Vector2 _end;
        Rect _rect;

        public bool Drawing { get; set; }

        public RectSelectState(SelectionAction context) : base(context) { }

        public override void Start()
        {
            _start = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        }

        public override void Update()
        {
            _end = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

            // A left release or a held right button both end the rectangle and commit it.
            if (cInput.GetMouseButtonUp(0) || cInput.GetMouseButton(1))
            {

                // Width and height are negative when dragging up or left. For example, a start of
                // (200,100) and an end of (50,300) give a width of -150, which is why Contains is
                // called with allowInverse set to true.
                _rect = new Rect(_start.x, _start.y, _end.x - _start.x, _end.y - _start.y);
                var selectedObjects = new List<VoxelObject>();

                for (var i = 0; i < this._context.EditContext.VoxelObjects.Count; ++i)
                {
                    var vertices = Utils.GetBoundsCorners(this._context.EditContext.VoxelObjects[i].Bounds);
                    var inside = true;

                    // An object is taken only if all eight corners of its bounds project inside
                    // the rectangle, so a partial overlap excludes it. Locked objects are skipped
                    // as well.
                    for (var j = 0; j < 8; ++j)
                    {
                        var vertInSc = _context._raycastCamera.WorldToScreenPoint(vertices[j]);
                        vertInSc.y = Screen.height - vertInSc.y;
                        if (!_rect.Contains(vertInSc, true))
                        {
                            inside = false;
                            break;
                        }
                    }

                    if (inside && !this._context.EditContext.VoxelObjects[i].IsLocked)
                    {
                        selectedObjects.Add(this._context.EditContext.VoxelObjects[i]);
                    }
                }

                // The command is queued even when no object qualifies, then control returns to the
                // wait state.
                _context.EditContext.CommandHolder.AddCommand(new RectSelectCommand(_context.EditContext, selectedObjects.ToArray()));
                _context.SetWaitForActionState();
                _context._validClick = false;
            }
        }

        public override void OnGUI()
        {
            var padding = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) - _start;

            // The box is drawn only once the drag exceeds 2 pixels on both axes, so a near-click
            // shows nothing.
            if (Mathf.Abs(padding.x) > 2 && Mathf.Abs(padding.y) > 2)
            {
                GUI.Box(new Rect(_start, padding), string.Empty, _context.style);
            }
        }
    }
}
