/*
 * Holds a Bullet rigid body to a movable target through a temporary constraint, so the world still
 * resolves its collisions while it follows. Grab builds either a point-to-point constraint or a
 * fully locked six-degree constraint, Move shifts that constraint's world-side anchor, and Release
 * removes and disposes it. The grabbed body and constraint are shared by these calls, and the
 * body's sleep setting is cached at grab time and restored on release.
 */
using System;
using BulletSharp;
using BulletSharp.Math;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;

class BtRigidBodyGrabber
{
    private RigidBody          _pickedBody;
    private TypedConstraint    _pickConstraint;
    /// <summary>
    /// True when the body already had DisableDeactivation before the grab, so Release must leave it
    /// that way.
    /// </summary>
    private bool               _cachedPickedBodyDisableDeactivation;
    
    public bool               IsGrabbing => _pickConstraint != null;
    public RigidBody          GrabbedBody => _pickedBody;

    public Vector3            Position
    {
        get
        {
            if (_pickConstraint is Point2PointConstraint point2Point)
                return point2Point.PivotInB.ToUnityVector3();
            if (_pickConstraint is Generic6DofConstraint generic6Dof)
                return generic6Dof.FrameOffsetA.Row4.ToVector3().ToUnityVector3();
            return Vector3.zero;
        }
    }

    public Quaternion         Rotation => Quaternion.identity;

    #region Public
    public bool Grab(RigidBody body, Vector3 worldGrabPoint, Quaternion worldGrabRotation, bool allowFreeMovement)
    {
        if (body == null || body.IsStaticObject || body.IsKinematicObject)
            return false;
        
        Release();

        // Sleeping is turned off while held, so the body keeps responding as the target moves.
        _cachedPickedBodyDisableDeactivation = body.ActivationState == ActivationState.DisableDeactivation;
        body.ActivationState                 = ActivationState.DisableDeactivation;
        
        // The inverse center-of-mass transform turns the world grab point into the body's local
        // frame, which is where both constraints take their body-side pivot.
        var localPickPoint = BulletSharp.Math.Vector3.TransformCoordinate(worldGrabPoint.ToBulletVector3(), Matrix.Invert(body.CenterOfMassTransform));
        
        if (allowFreeMovement)
        {
            Release();
            // With one body, the constraint ties its local pivot to a world point kept in
            // PivotInB, which Move updates; the body stays free to rotate about it.
            var p2P = new Point2PointConstraint(body, localPickPoint)
            {
                Setting =
                {
                    ImpulseClamp     = 30,
                    Tau              = 0.001f,
                }
            };
            BtDiscreteDynamicsWorld.Instance.World.AddConstraint(p2P);
            _pickConstraint = p2P;
        }else
        {
            Release();
            // Zero lower and upper limits on all linear and angular axes pin the grabbed frame to
            // frame A, holding both position and orientation.
            var dof6 = new Generic6DofConstraint(body, Matrix.Translation(localPickPoint), false)
            {
                LinearLowerLimit  = BulletSharp.Math.Vector3.Zero,
                LinearUpperLimit  = BulletSharp.Math.Vector3.Zero,
                AngularLowerLimit = BulletSharp.Math.Vector3.Zero,
                AngularUpperLimit = BulletSharp.Math.Vector3.Zero
            };
            // Indices 0 to 2 are the linear axes and 3 to 5 the angular ones; each gets the same
            // softness and error correction at its limit.
            dof6.SetParam(ConstraintParam.StopCfm, 0.8f, 0);
            dof6.SetParam(ConstraintParam.StopCfm, 0.8f, 1);
            dof6.SetParam(ConstraintParam.StopCfm, 0.8f, 2);

            dof6.SetParam(ConstraintParam.StopCfm, 0.8f, 3);
            dof6.SetParam(ConstraintParam.StopCfm, 0.8f, 4);
            dof6.SetParam(ConstraintParam.StopCfm, 0.8f, 5);
            
            dof6.SetParam(ConstraintParam.StopErp, 0.1f, 0);
            dof6.SetParam(ConstraintParam.StopErp, 0.1f, 1);
            dof6.SetParam(ConstraintParam.StopErp, 0.1f, 2);

            dof6.SetParam(ConstraintParam.StopErp, 0.1f, 3);
            dof6.SetParam(ConstraintParam.StopErp, 0.1f, 4);
            dof6.SetParam(ConstraintParam.StopErp, 0.1f, 5);
            BtDiscreteDynamicsWorld.Instance.World.AddConstraint(dof6);
            _pickConstraint = dof6;
        }
        _pickedBody = body;
        return true;
    }

    public void Release()
    {
        if (_pickConstraint == null)
            return;
        
        BtDiscreteDynamicsWorld.Instance.World.RemoveConstraint(_pickConstraint);
        _pickConstraint.Dispose();
        _pickConstraint = null;

        // A body that was already set never to sleep keeps that state; otherwise it is woken with
        // its sleep timer reset so it can settle on its own.
        if (!_cachedPickedBodyDisableDeactivation)
        {
            if (_pickedBody?.IsValid() == true)
            {
                _pickedBody.ForceActivationState(ActivationState.ActiveTag);
                _pickedBody.DeactivationTime = 0.0f;
            }
        }
        
        _pickedBody = null;
    }
    
    public void Move(Vector3 worldPosition, Quaternion worldRotation)
    {
        var position   = worldPosition   .ToBulletVector3();
        var rotation   = worldRotation   .ToBulletQuaternion();
        
        // For the point constraint only the world pivot moves; for the six-degree constraint the
        // translation row of frame A is overwritten, which the Position getter reads back.
        if (_pickConstraint is Point2PointConstraint point2Point)
        {
            point2Point.PivotInB = position;
            return;
        }
        if (_pickConstraint is Generic6DofConstraint generic6Dof)
        {
            var frame            = generic6Dof.FrameOffsetA;
            frame.M41            = position.X;
            frame.M42            = position.Y;
            frame.M43            = position.Z;
            generic6Dof.FrameOffsetA = frame;
        }
    }
    #endregion
}
