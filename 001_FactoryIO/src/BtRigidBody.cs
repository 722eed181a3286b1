/*
 * Wraps a Bullet rigid body for a Unity GameObject. Awake gathers the BtShape components on this
 * object and its children into one collision shape, builds the body around a motion state, applies
 * the serialized settings and adds the body to the BtDiscreteDynamicsWorld singleton, which must
 * already exist. After that, the property setters push each change straight into the live body.
 * OnEnable and OnDisable add the body to the world and remove it again, keeping its gravity across
 * the gap. Destroy removes the body and disposes it.
 */
using BulletSharp;
using BulletSharp.Math;
using UnityEngine;
using Vector3 = BulletSharp.Math.Vector3;

public class BtRigidBody : MonoBehaviour
{

    //----------------------
    // serialized properties

	[SerializeField]
	private float mass = 10f;

	[SerializeField]
	private float restitution = 0f;

	[SerializeField]
	private float friction = 0.5f;

	[SerializeField]
	private float angularDamping = 0f;

	[SerializeField]
	private float linearDamping = 0f;

	[SerializeField]
	private bool isKinematic = false;

	[SerializeField]
	private bool isTrigger = false;

	[SerializeField]
	private bool disableDeactivation = false;

    [SerializeField]
    private bool lockRotation = false;

    public bool setAsDraggable;

    public bool setAsInteractable;

    public bool lockCollisionFilters;


    // collision group this rigidbody belongs to
	// for more info see http://bulletphysics.org/mediawiki-1.5.8/index.php/Collision_Filtering
	public BtCollisionFilterGroups collisionFilterGroup = BtCollisionFilterGroups.DefaultFilter;
	public BtCollisionFilterMasks collisionFilterMask = BtCollisionFilterMasks.AllFilter;

    //----------------------
    // public properties

    public CompoundShape CompoundShape { get; private set; }

    /// <summary>
    /// Read from the Bullet body's world transform, not from the Unity Transform.
    /// </summary>
    public UnityEngine.Vector3 NonInterpolatedPosition
	{
		get
		{
			return RigidBody.WorldTransform.Origin.ToUnityVector3();
		}
	}

	public UnityEngine.Quaternion NonInterpolatedRotation
	{
		get
		{
			return BulletSharp.Math.Quaternion.RotationMatrix(RigidBody.WorldTransform).ToUnityQuaternion();
		}
	}

	public UnityEngine.Bounds Aabb
	{
		get
		{
			Vector3 aabbMin, aabbMax;
			RigidBody.GetAabb(out aabbMin, out aabbMax);
			// Bounds wants a center and a size: min (0,0,0) and max (2,4,6) give center (1,2,3)
			// and size (2,4,6).
			return new UnityEngine.Bounds(((aabbMin + aabbMax) * 0.5f).ToUnityVector3(), (aabbMax - aabbMin).ToUnityVector3());
		}
	}

	public float Mass
	{
		get
		{
			return mass;
		}
		set
		{
			// Every setter here acts only on a real change, so assigning the same value never
			// touches the body; UpdateMass recomputes inertia for the new mass.
			if(mass != value){
				mass = value;
				UpdateMass();
			}
		}
	}

	public bool IsKinematic
	{
		get
		{
			return isKinematic;
		}
		set
		{
			// UpdateCollisionFlags rebuilds all flags from scratch, so the kinematic, static and
			// trigger bits stay consistent with each other.
			if(isKinematic != value){
				isKinematic = value;
				UpdateCollisionFlags();
			}
		}
	}

	public float Friction
	{
		get
		{
			return friction;
		}
		set
		{
			if(friction != value){
				friction = value;
				RigidBody.Friction = value;
			}
		}
	}

	public float LinearDamping
	{
		get
		{
			return linearDamping;
		}
		set
		{
			if(linearDamping != value){
				linearDamping = value;
				// SetDamping always takes both values, so the unchanged angular value is passed
				// along with the new one.
				RigidBody.SetDamping(linearDamping, angularDamping);
			}
		}
	}

	public float AngularDamping
	{
		get
		{
			return angularDamping;
		}
		set
		{
			if(angularDamping != value){
				angularDamping = value;
				RigidBody.SetDamping(linearDamping, angularDamping);
			}
		}
	}

	public bool IsTrigger
	{
		get
		{
			return isTrigger;
		}
		set
		{
			if(isTrigger != value){
				// Only the NoContactResponse bit is toggled; the other flags are left as they are.
				if(value){
					RigidBody.CollisionFlags |= CollisionFlags.NoContactResponse;
				}else{
					RigidBody.CollisionFlags &= ~CollisionFlags.NoContactResponse;
				}

				isTrigger = value;
			}
		}
	}

	public bool DisableDeactivation
	{
		get
		{
			return disableDeactivation;
		}
		set
		{
			if(disableDeactivation != value){
				disableDeactivation = value;
				RigidBody.ActivationState = disableDeactivation ? ActivationState.DisableDeactivation : ActivationState.ActiveTag;
            }
		}
	}

    public bool LockRotation
    {
        get { return lockRotation; }
        set { lockRotation = value; }
    }

    public RigidBody RigidBody;

	/// <summary>
	/// Copy of the body's flags, refreshed only by UpdateCollisionFlags.
	/// </summary>
	public CollisionFlags CollisionFlags;

	private MotionState motionState;

	private VoxelObject _parentVoxelObject;

	/// <summary>
	/// Holds the body's gravity while it is out of the world, so OnEnable can restore it.
	/// </summary>
	private Vector3 cachedGravity;

    void Awake()
	{

		// A kinematic body is forced to zero mass, so its inertia below stays zero.
		if(isKinematic){
			mass = 0;
		}

        // DefaultMotionState only stores a matrix seeded from the current pose without scale,
        // while BtMotionState is handed this Transform.
        if (overrideMotionState)
            motionState = new DefaultMotionState(transform.ToBulletMatrixNoScale());
        else
		    motionState = new BtMotionState(transform);

        CollisionShape shape = null;

		// use all BtShape children
		BtShape[] shapes = GetComponentsInChildren<BtShape>();
		// With one shape, a plain shape is used unless that shape sits on a child with a
		// non-identity offset, in which case it is wrapped in a compound holding that offset.
		if(shapes.Length == 1){
			// only one BtShape object: simple Rigidbody Shape
			shapes[0].Create(BtDiscreteDynamicsWorld.Instance);

			// keep reference to the BtShape component
			shapes[0].Shape.UserObject = shapes[0];

			shape = shapes[0].Shape;
			// compare if local matrix of that child shape is anything but identity
			// if so, we need to have a CompoundShape
			if(shapes[0].transform != transform){
				BulletSharp.Math.Matrix localTrans = shapes[0].transform.ToBulletLocalMatrixLossyScaled(transform);
				if(localTrans != BulletSharp.Math.Matrix.Identity){
					CompoundShape compShape = new CompoundShape(true);
					compShape.AddChildShape(localTrans, shapes[0].Shape);
					shape = compShape;
				}
			}
		} else if(shapes.Length > 1){

			CompoundShape comp = new CompoundShape(true);

            foreach (BtShape shape2 in shapes)
			{
                // find out if this child has one or more Rigidbodys as parents
                // that are marked as kinematic
                // if so, we ignore this shape and assume that it will be animated
                // and won't have a direct relation to this rigidbody
                BtRigidBody childRbody = shape2.GetComponent<BtRigidBody>() ?? (shape2.transform.parent.GetComponent<BtRigidBody>());
				if( childRbody != null && childRbody.isKinematic && childRbody != this ){
					continue;
				}

				shape2.Create(BtDiscreteDynamicsWorld.Instance);

				// keep reference to the BtShape component
				shape2.Shape.UserObject = shape2;

                // Shapes on this object get the identity matrix; child shapes get their pose
                // relative to this transform, including lossy scale.
                BulletSharp.Math.Matrix localTrans 
                    = shape2.transform == transform 
                    ? 
                    BulletSharp.Math.Matrix.Identity
                    : 
                    shape2.transform.ToBulletLocalMatrixLossyScaled(transform);
                comp.AddChildShape(localTrans, shape2.Shape);
			}

			shape = comp;
		}

		if(shape != null){
			// set inertia
			Vector3 localInertia = new Vector3(0.0f, 0.0f, 0.0f);
			// Zero mass leaves inertia at zero, which gives a static body.
			if (!Mathf.Approximately(mass,0))
			{
				shape.CalculateLocalInertia(mass, out localInertia);
			}

			// The construction info is disposed once the body exists; the body keeps the motion
			// state and shape.
			using (var rbInfo = new RigidBodyConstructionInfo(mass, motionState, shape, localInertia))
			{
				RigidBody = new RigidBody(rbInfo);

				// CompoundShape is set only when the final shape is compound; UpdateMass,
				// AddChildShape and RemoveChildShape rely on it.
				var cShape = shape as CompoundShape;
				if (cShape != null)
				{
					CompoundShape = cShape;
				}
			}
		}

		RigidBody.UserObject = this;
		RigidBody.UserIndex = -1;

		// A zero in the inspector means the body keeps the damping it had at construction.
		if(linearDamping == 0){
			linearDamping = RigidBody.LinearDamping;
		}
		if(angularDamping == 0){
			angularDamping = RigidBody.AngularDamping;
		}

		// UpdateMass runs before UpdateCollisionFlags, which reads mass and disableDeactivation to
		// choose the static and activation state.
		UpdateMass();
		RigidBody.Friction = friction;
		RigidBody.Restitution = restitution;
		RigidBody.SetDamping(linearDamping, angularDamping);
		UpdateCollisionFlags();
		RigidBody.ActivationState = disableDeactivation ? ActivationState.DisableDeactivation : ActivationState.ActiveTag;
		RigidBody.SetSleepingThresholds(BtDiscreteDynamicsWorld.Instance.linearSleepingThreshold, BtDiscreteDynamicsWorld.Instance.angularSleepingThreshold);

		// Gravity is cached only after registration, so it holds the value the body has once it is
		// in the world.
		BtDiscreteDynamicsWorld.Instance.AddRigidBody(this);
		cachedGravity = RigidBody.Gravity;
		// The search includes this object itself.
		_parentVoxelObject = transform.GetComponentInParent<VoxelObject>();
	}

    public bool overrideMotionState;

	/// <summary>
	/// Removes the body from the world, then disposes the motion state and the body; clearing
	/// RigidBody makes a second call do nothing.
	/// </summary>
	public void Destroy()
	{
		if (BtDiscreteDynamicsWorld.Instance != null && RigidBody != null){
			BtDiscreteDynamicsWorld.Instance.RemoveRigidBody(this);
			if (RigidBody.MotionState != null)
			{
				motionState = null;
				RigidBody.MotionState.Dispose();
			}
			RigidBody.Dispose();
			RigidBody = null;
		}
	}

    //-------------------------
    // suspend/resume simulation

    void OnEnable()
	{
		// Restores the gravity saved by OnDisable or SetGravity after the body is added back.
		BtDiscreteDynamicsWorld.Instance.AddRigidBody(this);
		RigidBody.Gravity = cachedGravity;
	}

    void OnDisable()
	{
		if(BtDiscreteDynamicsWorld.Instance != null && RigidBody != null){
			cachedGravity = RigidBody.Gravity;
			BtDiscreteDynamicsWorld.Instance.RemoveRigidBody(this);
		}
	}

	/// <summary>
	/// Updates the cache too, so the value outlasts a disable and enable cycle.
	/// </summary>
	public void SetGravity(Vector3 gravity)
	{
		cachedGravity = gravity;
		RigidBody.Gravity = gravity;
	}

    //----------
    // internals

    void UpdateCollisionFlags()
	{
		//setting correct kinematic state
		RigidBody.CollisionFlags = CollisionFlags.None;
		if (isKinematic)
		{
			RigidBody.CollisionFlags |= CollisionFlags.KinematicObject;
			// Kinematic bodies never sleep, so the pose they are moved to keeps reaching the
			// simulation.
			RigidBody.ForceActivationState(ActivationState.DisableDeactivation);
		}
		else
		{
			// A zero-mass body that is not kinematic is flagged static.
			if (Mathf.Approximately(0f, mass))
			{
				RigidBody.CollisionFlags |= CollisionFlags.StaticObject;
			}

			if(disableDeactivation){
				RigidBody.ActivationState = ActivationState.DisableDeactivation;
			}else{
				RigidBody.ForceActivationState(ActivationState.ActiveTag);
				// Resetting the deactivation timer restarts the countdown before the body can
				// sleep.
				RigidBody.DeactivationTime = 0f;
			}
		}
		if(isTrigger)
		{
			RigidBody.CollisionFlags |= CollisionFlags.NoContactResponse;
		}
		CollisionFlags = RigidBody.CollisionFlags;
	}

	void UpdateMass()
	{
		Vector3 localInertia;
		if (CompoundShape == null)
		{
			// With no compound, the inertia comes from the first BtShape found among this object
			// and its children.
			var shape = GetComponentsInChildren<BtShape>()[0].Shape;
			shape.CalculateLocalInertia(mass, out localInertia);
		}
		else
		{
			CompoundShape.CalculateLocalInertia(mass, out localInertia);
		}
		RigidBody.SetMassProps(mass, localInertia);
	}

	/// <summary>
	/// Needs a body built from a compound shape; the shape is placed with the same local matrix
	/// rule as in Awake.
	/// </summary>
	public void AddChildShape(BtShape shape)
	{
		shape.Create(BtDiscreteDynamicsWorld.Instance);
		if(shape.transform == transform){
			CompoundShape.AddChildShape(BulletSharp.Math.Matrix.Identity, shape.Shape);
		}else{
			CompoundShape.AddChildShape(shape.transform.ToBulletLocalMatrixLossyScaled(transform), shape.Shape);
		}
	}

	public void RemoveChildShape(BtShape shape)
	{
		CompoundShape.RemoveChildShape(shape.Shape);
	}

	/// <summary>
	/// Writing both the body and the motion state keeps them in agreement; any scale on the new
	/// transform is dropped.
	/// </summary>
	public void SetTransform(Transform newTransform)
	{
		var m = newTransform.ToBulletMatrixNoScale();

        RigidBody.WorldTransform = m;
        
        motionState.SetWorldTransform(ref m);
	}

    //--------
    // events

	public interface ICollisionCallbackEventHandler
	{
		void OnVisitPersistentManifold(ref PersistentManifold pm, BtRigidBody thisRb, BtRigidBody otherRb);
		void OnFinishedVisitingManifolds();
	}

	/// <summary>
	/// Only one handler is stored; each call to AddCollisionCallbackEventHandler overwrites it.
	/// </summary>
	private ICollisionCallbackEventHandler _onCollisionCallback;

	public void AddCollisionCallbackEventHandler(ICollisionCallbackEventHandler handler)
	{
		_onCollisionCallback = handler;
		BtDiscreteDynamicsWorld.Instance.CollisionHandler.Register(_onCollisionCallback);
	}

	public void RemoveOnCollisionCallbackEventHandler()
	{
		// Deregisters only when a handler is stored and the world still exists; the field is
		// cleared in either case.
		if(_onCollisionCallback != null && BtDiscreteDynamicsWorld.Instance != null)
		{
			BtDiscreteDynamicsWorld.Instance.CollisionHandler.Deregister(_onCollisionCallback);
		}
		_onCollisionCallback = null;
	}

	public ICollisionCallbackEventHandler collisionCallbackEventHandler
	{
		get
		{
			return _onCollisionCallback;
		}
	}

	public VoxelObject ParentVoxelObject
	{
		get
		{
			return _parentVoxelObject;
		}
	}

	public MotionState MotionState
	{
		get
		{
			return motionState;
		}
	}
}
