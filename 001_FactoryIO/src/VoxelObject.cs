using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Voxel objects are controlled objects. They consist voxels that are place on the voxel grid.
/// Voxel objects can have components that are connected to external devices.
/// </summary>
[Serializable]
public class VoxelObject : MonoBehaviour
{
    // static counters
    public static int Counter;
    /// <summary>
    /// Only increases, so IDs are not reused after an object is destroyed, while Counter counts
    /// live objects.
    /// </summary>
    public static int IDGenerator;

    /// <summary>
    /// Which voxels does this object consist of?
    /// </summary>
    [SerializeField]
    private Vector3Int[] localVoxels;
    /// <summary>
    /// How many voxels does this object consist of?
    /// </summary>
    [SerializeField]
    private Vector3Int volume = Vector3Int.zero;
    /// <summary>
    /// Movement constraints of this object.
    /// </summary>
    [SerializeField]
    private Constraint constraints = Constraint.Default;

    private VoxelWorld _world;

    /// <summary>
    /// What are the current voxels being used by this object?
    /// </summary>
    private Vector3Int[] _worldVoxels;
    /// <summary>
    /// What is the current voxel being used by this object as the pivot?
    /// </summary>
    private Vector3Int _worldPivotVoxel;

    /// <summary>
    /// World scene ID for editor.
    /// </summary>
    public int ID { get; private set; }

    public Guid Key { get; set; }
    public Guid GroupKey { get; set; }
    public bool IsLocked { get; set; }
    public bool showDebug = false;
    public bool checkWorldBounds = false;
    public string PrefabName { get; set; }
    public GameObject RootGameObject { get; set; }

    public Vector3Int[] Voxels
    {
        get { return _worldVoxels; }
    }

    public Vector3Int Pivot
    {
        get { return _worldPivotVoxel; }
    }

    public Vector3Int Volume
    {
        get { return volume; }
    }

    public Constraint Constraints
    {
        get { return constraints; }
    }

    public Vector3Int Forward { get; private set; }
    public Vector3Int Up { get; private set; }
    public Vector3Int Right { get; private set; }
    public float FineRotation { get; set; } = 0;

    /// <summary>
    /// Stored bounds for the (unsigned) distance to another bounds.
    /// </summary>
    public Bounds Bounds { get; private set; }

    public bool RegistrationAllowed { get; private set; }

    /// <summary>
    /// Is this object registered (placed in the VoxelWorld)?
    /// </summary>
    public bool IsRegistered { get; private set; }

    /// <summary>
    /// How far out of world bounds (inclusive) is this object?
    /// </summary>
    public Vector3Int OutOfWorld { get; private set; }

    public ComponentIO ComponentIO { get; private set; }
    public VoxelObject ChildVoxelObject { get; set; }
    public MaterializedItem MaterializedItem { get; private set; }
    public PositionAdjuster PositionAdjuster { get; private set; }

    public float FinePosition
    {
        get
        {
            return PositionAdjuster?.Displacement ?? 0f;
        }
        set
        {
            if (constraints.IsSet(Constraint.FinePosition) || PositionAdjuster == null || value == PositionAdjuster.Displacement)
            {
                return;
            }

            PositionAdjuster.Displacement = value;
        }
    }

    private void Awake()
    {
        Counter++;
        ID = IDGenerator++;

        _world = GameObject.Find("/VoxelWorld").GetComponent<VoxelWorld>();
        // Before any SetTransform the voxels take the identity axes around a pivot of (0,0,0).
        _worldVoxels = new Vector3Int[localVoxels.Length];

        for (var i = 0; i < localVoxels.Length; i++)
        {
            _worldVoxels[i] = localVoxels[i].Transform(
                new Vector3Int(0, 0, 1),
                Vector3Int.up,
                Vector3Int.right,
                _worldPivotVoxel
            );
        }

        _btRigidBodies = GetComponentsInChildren<BtRigidBody>(true);
        _cachedFilterGroups = new BtCollisionFilterGroups[_btRigidBodies.Length];
        _cachedFilterMasks = new BtCollisionFilterMasks[_btRigidBodies.Length];
        _cachedIsKinematic = new bool[_btRigidBodies.Length];
        for (int i = 0; i < _btRigidBodies.Length; i++)
        {
            _cachedFilterGroups[i] = _btRigidBodies[i].collisionFilterGroup;
            _cachedFilterMasks[i] = _btRigidBodies[i].collisionFilterMask;
            _cachedIsKinematic[i] = _btRigidBodies[i].IsKinematic;
        }
        ComponentIO = GetComponent<ComponentIO>();
        MaterializedItem = GetComponent<MaterializedItem>();
        PositionAdjuster = this.GetComponentInChildren<PositionAdjuster>();

        // Objects start in edit mode: kinematic and in the static filter group. The original
        // filters are cached first so SwitchToRun can put them back.
        ChangeFiltersToKinematic(BtCollisionFilterGroups.StaticFilter);

        // Local min and max start at opposite extremes so that the first voxel sets both of them.
        _localMin = Vector3Int.one * int.MaxValue;
        _localMax = Vector3Int.one * int.MinValue;
        foreach(var voxel in localVoxels)
        {
            _localMax = Vector3Int.Max(_localMax, voxel);
            _localMin = Vector3Int.Min(_localMin, voxel);
        }
    }

    private void OnDestroy()
    {
        Counter--;

        var constraints = GetComponentsInChildren<BtConstraint>();
        foreach (var constraint in constraints)
        {
            constraint.Destroy();
        }

        var rigidBodies = GetComponentsInChildren<BtRigidBody>();
        foreach (var rigidBody in rigidBodies)
        {
            rigidBody.Destroy();
        }
    }

    public void UpdateRegistrationAllowed()
    {
        // Only the two corners of the transformed box are tested; because the box is axis-aligned,
        // both corners being inside means every voxel is inside.
        var areAllInBounds = _world.Encompasses(_localMax.Transform(Forward, Up, Right, _worldPivotVoxel)) &&
                            _world.Encompasses(_localMin.Transform(Forward, Up, Right, _worldPivotVoxel));

        // Occupancy is checked only after the bounds check passes, because IndexFor reads outside
        // the bit array for voxels outside the world.
        RegistrationAllowed = areAllInBounds && !_world.IsAnyOccupied(_worldVoxels);
    }

    /// <summary>
    /// Moves the object to a different position. Don't move it twice every frame.
    ///
    /// <para>
    /// A VoxelObject can be moved freely or restrained to a set of positions and rotations (e.g. when linked to a component).
    /// </para>
    /// </summary>
    public void Translate(Vector3Int amount)
    {
        if (amount == Vector3Int.zero)
            return;

        // The pivot and the voxels move by the same amount so they stay consistent with each
        // other.
        _worldPivotVoxel += amount;

        for (var i = 0; i < _worldVoxels.Length; i++)
        {
            _worldVoxels[i] += amount;
        }

        UpdateRegistrationAllowed();
        UpdateBoundsAndOutOfWorld();
    }

    /// <summary>
    /// Rotates the points by 90 degrees around a center.
    /// </summary>
    public void Rotate(Rotation rotation, Vector3Int center)
    {
        if (!AllowsRotation(rotation))
        {
            return;
        }

        // The pivot and voxels turn about center, but the axis vectors turn about the origin
        // because they are directions, not points.
        _worldPivotVoxel = _worldPivotVoxel.Rotate(rotation, center);
        Forward = Forward.Rotate(rotation, Vector3Int.zero);
        Up = Up.Rotate(rotation, Vector3Int.zero);
        Right = Right.Rotate(rotation, Vector3Int.zero);

        for (var i = 0; i < _worldVoxels.Length; i++)
        {
            _worldVoxels[i] = _worldVoxels[i].Rotate(rotation, center);
        }

        UpdateRegistrationAllowed();
        UpdateBoundsAndOutOfWorld();
    }

    /// <summary>
    /// Rotates the points angle in degrees around a center.
    ///
    /// <para>
    /// There are constraints to the rotation, particularly for how the orientation of the object
    /// is related to a component.
    /// </para>
    /// </summary>
    // arbitrary degrees
    public void FineRotate(float value)
    {
        static bool IsWall(VoxelObject voxelObject)
        {
            return voxelObject.GetComponent<VisionSensor>() != null;
        }

        if (constraints.IsSet(Constraint.FineRotation))
        {
            return;
        }

        FineRotation += value;

        // Objects with a VisionSensor get their fine rotation about local Z; all other objects
        // turn about local Y.
        var v = IsWall(this) ? Quaternion.Euler(0f, 0f, -value) : Quaternion.Euler(0f, value, 0f);

        gameObject.transform.rotation *= v;
        // The edit pose is updated so that switching back to edit mode keeps the fine rotation.
        _editRotation = gameObject.transform.rotation;
    }

    /// <summary>
    /// The voxel object has a position and rotation who translate how the voxels relate with the world.
    /// </summary>
    /// <param name="position">Position</param>
    /// <param name="forward">Forward</param>
    /// <param name="up">Up</param>
    /// <param name="right">Right</param>
    /// <param name="orientation">Orientation</param>
    public void SetTransform(Vector3Int position, Vector3Int forward, Vector3Int up, Vector3Int right, Quaternion orientation)
    {
        _worldPivotVoxel = position;
        Forward = forward;
        Up = up;
        Right = right;

        for (var i = 0; i < _worldVoxels.Length; i++)
        {
            _worldVoxels[i] = localVoxels[i].Transform(forward, up, right, _worldPivotVoxel);
        }

        UpdateRegistrationAllowed();
        UpdateBoundsAndOutOfWorld();

        _editPosition = gameObject.transform.position = Voxel.GetVoxelCenter(_worldPivotVoxel);

        _editRotation = gameObject.transform.rotation = orientation;

        // Recovers the fine rotation as the signed angle between the transform's forward and the
        // voxel forward about up.
        FineRotation = MathUtils.SignedAngle(gameObject.transform.forward, forward, up);
    }

    /// <summary>
    /// Register the object in the VoxelWorld matrix.
    /// <para>ATC: atomic</para>
    /// </summary>
    public void Register()
    {
        // Does not check RegistrationAllowed; callers must check it before registering.
        _world.Occupy(_worldVoxels);
        IsRegistered = true;
    }

    /// <summary>
    /// Unregister the object from the VoxelWorld matrix.
    /// <para>ATC: atomic</para>
    /// </summary>
    public void Unregister()
    {
        _world.Free(_worldVoxels);
        IsRegistered = false;
    }

    /// <summary>
    /// Does this object allow a particular rotation?
    /// </summary>
    /// <returns>whether rotation is allowed</returns>
    public bool AllowsRotation(Rotation rotation)
    {
        switch (rotation)
        {
            case Rotation.ClockWiseX:
            case Rotation.CounterClockWiseX:
                return !constraints.IsSet(Constraint.RotationX);
            case Rotation.ClockWiseY:
            case Rotation.CounterClockWiseY:
                return !constraints.IsSet(Constraint.RotationY);
            case Rotation.ClockWiseZ:
            case Rotation.CounterClockWiseZ:
                return !constraints.IsSet(Constraint.RotationZ);
            default:
                return false;
        }
    }

    public bool AllowsFineRotation
    {
        get
        {
            return !constraints.IsSet(Constraint.FineRotation);
        }
    }

    public bool AllowsFinePosition
    {
        get
        {
            return !constraints.IsSet(Constraint.FinePosition) && PositionAdjuster != null;
        }
    }

    public int PivotHeight
    {
        get
        {
            // Number of voxels between the lowest voxel and the pivot; for example a local min y
            // of -2 gives 2.
            return -_localMin.y;
        }
    }

    public void SwitchToEdit()
    {
        ChangeFiltersToKinematic(BtCollisionFilterGroups.StaticFilter);

        // Static objects keep their current pose; only their physics filters go back to edit mode.
        if (constraints.IsSet(Constraint.Static))
        {
            return;
        }

        gameObject.transform.position = _editPosition;
        gameObject.transform.rotation = _editRotation;
    }

    public void SwitchToRun()
    {
        RestoreFilterGroups();

        if (constraints.IsSet(Constraint.Static))
        {
            return;
        }

        // The pose is captured on entering run mode so that SwitchToEdit can return the object to
        // it after simulation.
        _editPosition = gameObject.transform.position;
        _editRotation = gameObject.transform.rotation;
    }

    private BtRigidBody[] _btRigidBodies;
    private void ChangeFiltersToKinematic(BtCollisionFilterGroups collisionGroup)
    {
        foreach (var btRigidBody in _btRigidBodies)
        {
            if(btRigidBody != null)
                BtDiscreteDynamicsWorld.Instance.RemoveRigidBody(btRigidBody);
            if (!btRigidBody.lockCollisionFilters)
            {
                btRigidBody.collisionFilterGroup = collisionGroup;
                btRigidBody.collisionFilterMask = BtCollisionFilterMasks.Static;
            }
            btRigidBody.IsKinematic = true;

            if (btRigidBody.LockRotation)
            {
                // An AngularFactor of one is applied while editing; run mode sets it to zero again
                // for rotation-locked bodies.
                btRigidBody.RigidBody.AngularFactor = BulletSharp.Math.Vector3.One;
            }
            if (btRigidBody != null)
                BtDiscreteDynamicsWorld.Instance.AddRigidBody(btRigidBody);
        }
    }

    private BtCollisionFilterGroups[] _cachedFilterGroups;
    private BtCollisionFilterMasks[] _cachedFilterMasks;
    private bool[] _cachedIsKinematic;
    private void RestoreFilterGroups()
    {
        for (int i = 0; i < _btRigidBodies.Length; i++)
        {
            var btRigidBody = _btRigidBodies[i];
            // Inactive bodies and floor bodies are left as they are.
            if (btRigidBody.gameObject.activeInHierarchy && btRigidBody.collisionFilterGroup != BtCollisionFilterGroups.Floor)
            {
                BtDiscreteDynamicsWorld.Instance.RemoveRigidBody(btRigidBody);
                if (!btRigidBody.lockCollisionFilters)
                {
                    btRigidBody.collisionFilterGroup = _cachedFilterGroups[i];
                    btRigidBody.collisionFilterMask = _cachedFilterMasks[i];
                }
                btRigidBody.IsKinematic = _cachedIsKinematic[i];
                // The body is resynced from the transform and its velocities are cleared, so no
                // motion left over from editing carries into the run.
                btRigidBody.SetTransform(btRigidBody.transform);
                btRigidBody.RigidBody.LinearVelocity = BulletSharp.Math.Vector3.Zero;
                btRigidBody.RigidBody.AngularVelocity = BulletSharp.Math.Vector3.Zero;

                if (btRigidBody.LockRotation)
                {
                    btRigidBody.RigidBody.AngularFactor = BulletSharp.Math.Vector3.Zero;
                }
                BtDiscreteDynamicsWorld.Instance.AddRigidBody(btRigidBody);
            }
        }
    }

    private (Vector3Int min, Vector3Int max) GetWorldVoxelMinMax()
    {
        var worldMax = _localMax.Transform(Forward, Up, Right, _worldPivotVoxel);
        var worldMin = _localMin.Transform(Forward, Up, Right, _worldPivotVoxel);

        // The per-axis min and max are taken again because a rotation can swap which corner is
        // lowest.
        return (Vector3Int.Min(worldMin, worldMax), Vector3Int.Max(worldMin, worldMax));
    }

    private void UpdateBoundsAndOutOfWorld()
    {
        (var min, var max) = GetWorldVoxelMinMax();

        Bounds = new Bounds
        {
            min = Voxel.GetVoxelCenter(min) - Vector3.one * Voxel.HalfSize,
            max = Voxel.GetVoxelCenter(max) + Vector3.one * Voxel.HalfSize,
        };

        // A value of zero on an axis means the object is inside the world on that axis.
        OutOfWorld = _world.DistanceTo(min, max);
    }

    private Vector3Int _localMax;
    private Vector3Int _localMin;
    private Vector3 _editPosition;
    private Quaternion _editRotation;

    public VoxelObject() : base()
    {
    }
}
