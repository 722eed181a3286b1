/*
 * Base for camera controllers: subclasses implement the abstract movement, focus, follow and
 * save/load operations, and this base finds the shared context in Awake and offers mouse-ray
 * picking. Awake looks up the objects tagged "Scripting" and "MainCamera", so a subclass that
 * overrides it must call base.Awake before it uses those fields. Focus casts a ray from the mouse,
 * stores the hit in Target and then calls the subclass's FocusTarget. The follow helpers write the
 * transform of the body under the mouse into the camera manager, or clear it.
 */
using FactoryIO.Scripting;
using UnityEngine;
public abstract class CameraModel : MonoBehaviour
{
    protected CameraManager _cameraManager;
    protected Scene _scene;
    protected FactoryIO.Scripting.Input _input;

    /// <summary>
    /// The manager's camera transform.
    /// </summary>
    protected Transform _cameraTransform;

    /// <summary>
    /// We need to track the mouse location for pick and camera follow.
    /// In the future could use the current raycast camera assigned to the
    /// current instructor.
    /// </summary>
    protected UnityEngine.Camera _raycastCamera;

    public abstract void Reset(bool instantaneous);

    public abstract void RotateUp();
    public abstract void RotateDown();
    public abstract void RotateRight();
    public abstract void RotateLeft();
    public abstract void MoveUp();
    public abstract void MoveDown();
    public abstract void MoveLeft();
    public abstract void MoveRight();
    public abstract void WheelUp();
    public abstract void WheelDown();
    public abstract void FocusTarget();
    public abstract void Follow();
	public abstract void CancelFollow();

	public abstract CameraPosition SavePosition(string name);
    public abstract void LoadPosition(CameraPosition position);
    public virtual Vector3 Target { get; set; }
    public abstract void SetCameraTransform(Transform cameraTransfrom);
    public abstract void ClearCameraTransform();

    protected virtual void Awake()
    {
        // Get the context for the camera model to use.
        GameObject contextObject = GameObject.FindWithTag("Scripting");

        _cameraManager = contextObject.GetComponent<CameraManager>();
        _scene = contextObject.GetComponent<Scene>();
        _input = contextObject.GetComponent<FactoryIO.Scripting.Input>();
        _raycastCamera = GameObject.FindWithTag("MainCamera").GetComponent<UnityEngine.Camera>();
    }

    /// <summary>
    /// Pick a target. Returns false if target is a button.
    /// </summary>
    protected bool PickTarget(out Vector3 hitPoint)
    {
        hitPoint = Vector3.zero;

        // Casts up to 200 units from the mouse against pickable shapes only; a hit on a shape
        // whose material is button counts as no target.
        if (BulletLite.RayCast(_raycastCamera.ScreenPointToRay(UnityEngine.Input.mousePosition), out BulletLite.BtClosestRayCallback cb, 200.0f, BtCollisionFilterMasks.Pickable, BtCollisionFilterGroups.RayCast) && (cb.btShape.material != ShapeMaterial.button))
        {
            hitPoint = cb.hitPoint;
			return true;
        }
        // On false the out value is whatever the callback holds, so Focus discards it.
        hitPoint = cb.hitPoint;
        return false;
    }

    protected bool PickTargetFollow(out Vector3 hitPoint)
    {
        // Unlike PickTarget, this uses the lazy cast with the all-filter mask and no button check,
        // so any shape the ray reaches counts as a hit.
        bool shapeFound = BulletLite.RayCastLazy(_raycastCamera.ScreenPointToRay(UnityEngine.Input.mousePosition), out BulletLite.BtClosestRayCallbackLazy cb, 200.0f, BtCollisionFilterMasks.AllFilter, BtCollisionFilterGroups.RayCast);

        hitPoint = cb.hitPoint;

        return shapeFound;
    }

    protected void SetFollowTransform()
    {
        var ray = _raycastCamera.ScreenPointToRay(UnityEngine.Input.mousePosition);

        // Sets FollowTransform to the transform of the rigid body under the mouse, or to null when
        // the ray hits nothing.
        _cameraManager.FollowTransform = BulletLite.RayCastLazy(ray, out BulletLite.BtClosestRayCallbackLazy cb, 200.0f, BtCollisionFilterMasks.AllFilter, BtCollisionFilterGroups.RayCast) ? cb.BtRigidBody.transform : null;
    }

    protected void ResetFollowTransform()
    {
        _cameraManager.FollowTransform = null;
    }

    public void Focus()
    {
        Vector3 target;
        // No shape picked
        if (!PickTarget(out target))
        {
            return;
        }
        // Target is set before FocusTarget because the subclass reads it there.
        Target = target;
        FocusTarget();
    }

	
}
