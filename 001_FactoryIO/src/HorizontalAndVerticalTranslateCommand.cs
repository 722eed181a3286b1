/*
 * Moves the selection voxel by voxel with the mouse, either across the horizontal plane through
 * the picked voxel or vertically while the vertical_translation key is held without a modifier.
 * Initialize picks the voxel under the cursor, or cancels if there is none, and builds the world's
 * boundary planes. Each Execute turns the mouse ray into a point and converts it to a voxel delta.
 * CheckVerticalTranslation and CanTranslateList adjust that delta before the selection moves. When
 * IsDoneVerification reports the end, the net voxel offset is kept for Undo and Redo, or the
 * command cancels if nothing moved.
 */
using FactoryIO.Scripting;
using UnityEngine;
using Input = UnityEngine.Input;

public class HorizontalAndVerticalTranslateCommand : TranslateCommand
{
    protected Vector3Int _pickedVoxel;
    protected Vector3Int _initialPosition;
    protected Vector3Int _amount;
    /// <summary>
    /// Boundary planes at the world's edges, each with its normal facing into the world.
    /// </summary>
    protected Plane _rightPlane;
    protected Plane _leftPlane;
    protected Plane _forwardPlane;
    protected Plane _backwardPlane;
    protected Plane _cameraPerpendicularPlane;
    protected Plane _horizontalPlane;
    /// <summary>
    /// Set when the vertical key is released; while it is set, horizontal deltas are ignored until
    /// the computed point changes.
    /// </summary>
    protected bool _vertical;
    protected Vector3 _cachedPoint;
    protected bool _dragable;
    protected bool _perpendicularPlaneCreated;

    public HorizontalAndVerticalTranslateCommand(EditContext receiver, bool dragable) : base(receiver)
    {
        _dragable = dragable;
    }

    public override void Initialize()
    {
        var world = _receiver.World;
        _rightPlane = new Plane(-Vector3.right, Voxel.GetVoxelCenter(new Vector3Int(world.Dimensions.x, 0, 0)));
        _leftPlane = new Plane(Vector3.right, Voxel.GetVoxelCenter(new Vector3Int(0, 0, 0)));
        _forwardPlane = new Plane(-Vector3.forward, Voxel.GetVoxelCenter(new Vector3Int(0, 0, world.Dimensions.z)));
        _backwardPlane = new Plane(Vector3.forward, Voxel.GetVoxelCenter(new Vector3Int(0, 0, 0)));
        var ray = _raycastCamera.ScreenPointToRay(Input.mousePosition);

        // Without a selectable hit within 100 units there is nothing to drag, so the command
        // cancels.
        if (BulletLite.RayCastLazy(ray, out var hitClosest, 100, BtCollisionFilterMasks.Selectable, BtCollisionFilterGroups.RayCast))
        {
            _pickedVoxel = Voxel.GetVoxelFromPosition(hitClosest.hitPoint);
        }
        else
        {
            ToCancel = true;
            return;
        }

        _horizontalPlane = new Plane(Vector3.up, Voxel.GetVoxelCenter(_pickedVoxel));

        // Re-reads the voxel where the ray crosses the plane through the hit voxel's center, so
        // the drag starts on the plane it moves on.
        if (_horizontalPlane.Raycast(ray, out float distance))
        {
            var point = ray.origin + (ray.direction * distance);
            _pickedVoxel = Voxel.GetVoxelFromPosition(point);
        }

        _initialPosition = _pickedVoxel;
        _cursorManager.SetCursor(CursorManager.Cursors.HorizontalDrag, true);
        _receiver.GridTool.Show();
    }

    public override void Execute()
    {
        var distToPlane = float.MaxValue;
        var ray = _raycastCamera.ScreenPointToRay(Input.mousePosition);
        var point = Vector3.zero;

        // Need to check intersection with all faces, once the camera can stay outside of the grid bounds
        if (_horizontalPlane.Raycast(ray, out float horizontalDist))
        {
            distToPlane = Mathf.Min(distToPlane, horizontalDist);
        }
        // GetSide is true while the camera is on the inner side of a boundary. The nearest of the
        // floor and wall hits wins, so a ray that would reach the drag plane far beyond the world
        // stops at the wall.
        if (_rightPlane.GetSide(ray.origin) && _rightPlane.Raycast(ray, out float dist))
        {
            distToPlane = Mathf.Min(distToPlane, dist);
        }
        if (_leftPlane.GetSide(ray.origin) && _leftPlane.Raycast(ray, out dist))
        {
            distToPlane = Mathf.Min(distToPlane, dist);
        }
        if (_forwardPlane.GetSide(ray.origin) && _forwardPlane.Raycast(ray, out dist))
        {
            distToPlane = Mathf.Min(distToPlane, dist);
        }
        if (_backwardPlane.GetSide(ray.origin) && _backwardPlane.Raycast(ray, out dist))
        {
            distToPlane = Mathf.Min(distToPlane, dist);
        }

        // When the camera looks steeply up or down (straight down gives |dot| = 1, above 0.8),
        // only the horizontal hit is used.
        if (IsNearParallel(_horizontalPlane, _raycastCamera.transform.forward))
        {
            distToPlane = horizontalDist;
        }

        point = ray.GetPoint(distToPlane);
        point.y = Voxel.GetVoxelCenter(_pickedVoxel).y;

        // With the camera within 0.1875 of the drag height, the ray almost grazes the horizontal
        // plane, so a plane facing the camera is used instead. That plane is built once per
        // stretch and rebuilt after the camera leaves this band.
        if (Mathf.Abs(_raycastCamera.transform.position.y - point.y) < 0.1875f)
        {
            if (!_perpendicularPlaneCreated)
            {
                _cameraPerpendicularPlane = new Plane(_raycastCamera.transform.forward, Voxel.GetVoxelCenter(_pickedVoxel));
                _perpendicularPlaneCreated = true;
            }
            _cameraPerpendicularPlane.Raycast(ray, out distToPlane);
            point = ray.origin + (ray.direction * distToPlane);
        }
        else
        {
            _perpendicularPlaneCreated = false;
        }

        point.y = Voxel.GetVoxelCenter(_pickedVoxel).y;

        var delta = Voxel.GetVoxelFromPosition(point) - _pickedVoxel;

        CheckVerticalTranslation(ref delta, point);
        // Both helpers take delta by ref and may change it before it is applied.
        CanTranslateList(ref delta);

        if (delta != Vector3Int.zero)
        {
            _pickedVoxel += delta;
            TranslateSelection(delta);
            _receiver.GridTool.Show();
        }

        if (IsDoneVerification())
        {
            // Net offset in voxels, which Undo and Redo pass to TranslateSelection negated or as
            // is.
            _amount = _pickedVoxel - _initialPosition;
            if (_amount != Vector3Int.zero)
            {
                if (!Input.GetKey(KeyCode.LeftShift)) // Dont focus using shift key
                {
                    // Moves an orbit camera's target to the drop point when auto focus is on.
                    if (_receiver.CameraManager.CurrentCameraModel is OrbitCamera orbitCam && _receiver.CameraManager.AutoFocus)
                    {
                        orbitCam.Target = point;
                        orbitCam.FocusTarget();
                    }
                }
                IsDone = true;
            }
            else
            {
                ToCancel = true;
            }
            _receiver.GridTool.Hide();
            _cursorManager.ReleaseCursor();
        }

        _cachedPoint = point;
    }

    protected override bool IsDoneVerification()
    {
        // A non-draggable move ends on the first call with the button held (a click); a draggable
        // move ends once the button is up.
        if (!_dragable)
        {
            return cInput.GetMouseButton(0);
        }
        return !cInput.GetMouseButton(0);
    }

    public override void Undo()
    {
        TranslateSelection(-_amount);
    }

    public override void Redo()
    {
        TranslateSelection(_amount);
    }

    private bool IsNearParallel(Plane plane, Vector3 vector)
    {
        // A unit vector within about 37 degrees of the normal counts as near parallel.
        return Mathf.Abs(Vector3.Dot(plane.normal, vector)) > 0.8f;
    }

    private void CheckVerticalTranslation(ref Vector3Int delta, Vector3 point)
    {
        // While the key is held, the delta comes from a vertical plane through the voxel center
        // that faces the camera horizontally, and only its y step is kept; a missed ray gives no
        // move.
        if (cInput.GetKey("vertical_translation") && !_receiver.ModifierDown())
        {
            // Re-anchors the horizontal plane at the current voxel, so later horizontal raycasts
            // use the new height.
            _horizontalPlane = new Plane(Vector3.up, Voxel.GetVoxelCenter(_pickedVoxel));
            var ray = _raycastCamera.ScreenPointToRay(Input.mousePosition);

            var normal = _raycastCamera.transform.position - Voxel.GetVoxelCenter(_pickedVoxel);
            normal.y = 0;
            normal.Normalize();

            var plane2 = new Plane(normal, Voxel.GetVoxelCenter(_pickedVoxel));

            point = Vector3.zero;
            delta = Vector3Int.zero;
            if (plane2.Raycast(ray, out float distance))
            {
                point = ray.origin + (ray.direction * distance);
                delta = Voxel.GetVoxelFromPosition(point) - _pickedVoxel;
                delta.x = delta.z = 0;
            }

            _cursorManager.SetCursor(CursorManager.Cursors.VerticalDrag, true);
        }

        if (cInput.GetKeyUp("vertical_translation"))
        {
            _vertical = true;

            _cursorManager.SetCursor(CursorManager.Cursors.HorizontalDrag, true);
        }

        if (_vertical)
        {
            // Holds the object where the vertical drag left it until the computed point moves.
            if (_cachedPoint == point)
            {
                delta = Vector3Int.zero;
            }
            else
            {
                _vertical = false;
            }
        }
    }

    public override string ToString()
    {
        return "[Horizontal and Vertical Translate Command]";
    }
}
