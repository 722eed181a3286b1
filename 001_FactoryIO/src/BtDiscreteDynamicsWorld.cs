using System;
using System.Collections.Generic;
using BulletSharp;
using UnityEngine;

/// <summary>
/// The scene's physics world, reached through <see cref="Instance"/> (it must awake before any body): each frame it
/// advances the Bullet world by the frame's real time at the effective time scale, in fixed steps of TimeStep (at most
/// MaxSubSteps a frame), and raises InternalTick before each step. Paused, it does not step.
/// </summary>
public class BtDiscreteDynamicsWorld : MonoBehaviour
{
    public static BtDiscreteDynamicsWorld Instance { get; private set; }

    public float linearSleepingThreshold = 0.8f;
    public float angularSleepingThreshold = 1.0f;

    public event Action<DynamicsWorld, float> InternalTick;

    // Raised after InternalTick, so the joints, belts and triggers use what the parts set for this step.
    internal event Action<float> StepStarting;
    // Raised once the bodies have moved and the overlaps are known.
    internal event Action StepFinished;

    public DiscreteDynamicsWorld World { get; private set; }

    public Dictionary<IntPtr, BtShape> BtShapes { get; } = new Dictionary<IntPtr, BtShape>();

    public BtCollisionHandler CollisionHandler { get; } = new BtCollisionHandler();

    public bool Pause { get; set; }

    public bool ApplyTimeScale { get; set; }

    public float TimeScale { get; set; } = 1.0f;

    public float TimeStep { get; set; } = 1.0f / 60.0f;

    public int MaxSubSteps { get; set; } = 20;

    /// <summary>
    /// How fast simulated time runs against real time: 0 while paused, TimeScale while it is applied, 1 otherwise.
    /// </summary>
    public float EffectiveTimeScale => Pause ? 0.0f : ApplyTimeScale ? TimeScale : 1.0f;

    /// <summary>
    /// Milliseconds the last frame's stepping took.
    /// </summary>
    public float LastElapsedTime { get; private set; }

    private readonly System.Diagnostics.Stopwatch _stopwatch = new System.Diagnostics.Stopwatch();

    private void Awake()
    {
        Instance = this;
        World = new DiscreteDynamicsWorld();
        World.SetInternalTickCallback(PreTick, null, true);
        World.SetInternalTickCallback(PostTick, null, false);
    }

    private void Update()
    {
        if (Pause)
        {
            return;
        }

        _stopwatch.Restart();
        World.StepSimulation(Time.unscaledDeltaTime * EffectiveTimeScale, MaxSubSteps, TimeStep);
        LastElapsedTime = (float)_stopwatch.Elapsed.TotalMilliseconds;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        World.Dispose();
    }

    public void AddRigidBody(BtRigidBody rb)
    {
        World.AddRigidBody(rb.RigidBody, (short)rb.collisionFilterGroup, (short)rb.collisionFilterMask);
    }

    public void RemoveRigidBody(BtRigidBody rb)
    {
        World.RemoveRigidBody(rb.RigidBody);
    }

    private void PreTick(DynamicsWorld world, float timeStep)
    {
        InternalTick?.Invoke(world, timeStep);
        StepStarting?.Invoke(timeStep);
    }

    private void PostTick(DynamicsWorld world, float timeStep)
    {
        CollisionHandler.Visit(world.Dispatcher);
        StepFinished?.Invoke();
    }
}
