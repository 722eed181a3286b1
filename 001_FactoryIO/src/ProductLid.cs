/*
 * Snaps a lid onto a product base beneath it during Run. Each frame a short downward ray from
 * bottomPoint seeks a plastic or metal base shape. If the bodies are aligned and the base's TopEnd
 * lies within minFitDistance, FitCap merges the base into the lid's body. Fitting then pauses
 * until RemoveCap, run on reset, splits them.
 */
using BulletSharp;
using UnityEngine;

public class ProductLid : Transportables
{
    public Transform bottomPoint;
    public Transform bottomCollider;
    public BtShape bottomShape;

    public float minFitDistance = 0.005f; // 0.5cm

    public float capDisplacement = 0.03f;

    /// <summary>
    /// Set while a base is attached; while it is non-null, Update skips any further fitting.
    /// </summary>
    private BtRigidBody baseRB;

    protected override void ResetState()
    {
        RemoveCap();

        base.ResetState();
    }

    private void Update()
    {
        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        if (baseRB != null)
        {
            return;
        }

        BulletLite.BtClosestRayCallback callback;
        // Fails when the 0.05 ray hits nothing, or hits a shape whose material is neither
        // product-base kind; a miss short-circuits before the callback is read.
        if (!BulletLite.RayCast(new Ray(bottomPoint.position, -bottomPoint.up), out callback, 0.05f, BtCollisionFilterMasks.IgnoreCamerasAndGizmos, BtCollisionFilterGroups.RayCast)
            || callback.btShape.material != ShapeMaterial.plasticProductBase
            && callback.btShape.material != ShapeMaterial.metalProductBase)
        {
            return;
        }

        bool sameFlipSign = Vector3.Dot(_rigidbody.transform.up, callback.btRigidBody.transform.up) > 0.99f;
        // Right axes must be parallel or perpendicular, so the base may be turned only by quarter
        // turns about the shared up axis.
        bool sameRotationPerpendicularAxis =
            Mathf.Abs(Vector3.Dot(_rigidbody.transform.right, callback.btRigidBody.transform.right)) < 0.01f
            || Mathf.Abs(Vector3.Dot(_rigidbody.transform.right, callback.btRigidBody.transform.right)) > 0.99f;

        // Rigidbody is not sligtly rotated and fliped as expeted.
        if (!sameFlipSign || !sameRotationPerpendicularAxis)
        {
            return;
        }

        // The distance between [bottomPoint] and [base topPoint] is longer than expected.
        if (Vector3.Distance(bottomPoint.transform.position, callback.btRigidBody.transform.Find("TopEnd").position) > minFitDistance)
        {
            return;
        }

        baseRB = callback.btRigidBody;

        FitCap(callback.btShape);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    private void FitCap(BtShape baseShape)
    {
        // Substitute one product to the other.
        _rigidbody.Mass += baseRB.Mass;

        // Copy flags.
        ShapeColor color = baseShape.color;
        ShapeMaterial material = baseShape.material;

        // Disable fitting product.
        baseRB.enabled = false;

        // The base's parent moves under the lid's body with no offset, then the base body sits
        // capDisplacement up the lid's local y.
        baseRB.transform.parent.SetParent(_rigidbody.transform);
        baseRB.transform.parent.localRotation = Quaternion.identity;
        baseRB.transform.parent.localPosition = Vector3.zero;
        baseRB.transform.localRotation = Quaternion.identity;
        baseRB.transform.localPosition = new Vector3(0, capDisplacement, 0);

        // Make cap
        bottomCollider.gameObject.SetActive(true);

        // Apply properties
        _rigidbody.AddChildShape(bottomShape);
        // The lid's bottom shape takes the base's color and material, read before the base was
        // disabled.
        bottomShape.color = color;
        bottomShape.material = material;

        // Group combined objects dependencies.
        VoxelObject.ChildVoxelObject = baseRB.ParentVoxelObject;
    }

    public void RemoveCap()
    {
        if (baseRB == null)
        {
            return;
        }

        // Undoes FitCap; the base's parent is detached to the scene root and its body re-enabled.
        _rigidbody.Mass -= baseRB.Mass;
        _rigidbody.RemoveChildShape(bottomShape);
        bottomCollider.gameObject.SetActive(false);
        baseRB.transform.parent.SetParent(null);
        baseRB.enabled = true;
        baseRB = null;

        VoxelObject.ChildVoxelObject = null;
    }
} 
