/*
 * Simulates a light curtain of evenly spaced parallel beams cast from a top origin downward. On
 * every physics-world tick it rebuilds the beam rays. In Edit mode it checks that the first and
 * last beams strike a synchronism checker face-on, and in Run mode it marks each beam blocked by
 * anything other than a checker or receiver. DetectedBeams and AnalogOutput carry that result to
 * the operating modes, while Update only draws the beams and status light from the tick's results;
 * Start must run before any tick, since it allocates every per-beam array.
 */
using BulletSharp;
using UnityEngine;

public class LightArray : ComponentIO
{
    static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    public int numberOfBeams = 8;
    public float range = 1.5f;
    public Color onColor = Color.green;
    public Color offColor = Color.black;

    public bool[] DetectedBeams { get; private set; }

    /// <summary>
    /// Scales the blocked-beam count to 0–10: with 8 beams and 3 blocked, (10 / 8) * 3 = 3.75.
    /// </summary>
    public float AnalogOutput => (10f / numberOfBeams) * _interruptedBeamCount;

    public Transform topBeamOrigin;
    public Transform bottomBeamOrigin;
    public Renderer emissiveRenderer;

    Vector3[] _beamOrigins;
    Ray[] _beamRays; // Top to bottom
    float _distanceBetweenBeams;
    bool[] _interruptedBeams;
    int _interruptedBeamCount;
    float[] _beamHitDistances;

    public Material detectionLineMaterial;
    public float detectionLineWidth;
    LineRenderer[] _detectionLines;
    Material[] _detectionLineMaterials;
    /// <summary>
    /// Minimum absolute cosine between a hit normal and the beam direction for a checker to count
    /// as facing the beam; 0.5 allows up to 60 degrees of tilt.
    /// </summary>
    float _dotThreshold = 0.5f;
    /// <summary>
    /// Written only while in Edit mode, so Run keeps the alignment result latched from the last
    /// Edit tick.
    /// </summary>
    bool _isOperational;

    #region UnityCallbacks

    // Start is called before the first frame update
    void Start()
    {
        _beamOrigins = new Vector3[numberOfBeams];
        _beamRays = new Ray[numberOfBeams];
        DetectedBeams = new bool[numberOfBeams];
        _interruptedBeams = new bool[numberOfBeams];
        _beamHitDistances = new float[numberOfBeams];
        _detectionLines = new LineRenderer[numberOfBeams];
        // The top-to-bottom span is split into numberOfBeams - 1 gaps: a 0.7 span with 8 beams
        // gives 0.1 spacing.
        _distanceBetweenBeams = Vector3.Distance(topBeamOrigin.position, bottomBeamOrigin.position) / (numberOfBeams - 1);
        _detectionLineMaterials = new Material[numberOfBeams];
        for (var i = 0; i < _detectionLines.Length; ++i)
        {
            _detectionLines[i] = new GameObject("DetectionLine").AddComponent<LineRenderer>();
            _detectionLines[i].transform.parent = transform;
            _detectionLines[i].material = detectionLineMaterial;
            _detectionLines[i].startWidth = _detectionLines[i].endWidth = detectionLineWidth;
            // Renderer.material returns a per-renderer instance, so each line can get its own
            // texture scale in Update.
            _detectionLineMaterials[i] = _detectionLines[i].material;
        }
        ResetState();

        // Detection runs on the physics tick rather than in Update; OnDestroy removes this
        // handler.
        BtDiscreteDynamicsWorld.Instance.InternalTick += InternalTick;
    }

    private void InternalTick(DynamicsWorld world, float timeStep)
    {
        for (var i = 0; i < _beamOrigins.Length; ++i)
        {
            // Beam i sits i spacings below the top origin along its up axis, and every beam points
            // along its forward axis.
            _beamOrigins[i] = topBeamOrigin.position - (topBeamOrigin.up * i * _distanceBetweenBeams);
            _beamRays[i].origin = _beamOrigins[i];
            _beamRays[i].direction = topBeamOrigin.forward;
        }

        // Calculate whether the mirror is correctly positioned
        var synchCheckBeam0 = BulletLite.RayCast(_beamRays[0], out var hitResult, range, BtCollisionFilterMasks.IgnoreCamerasAndGizmos, BtCollisionFilterGroups.RayCast);
        var topMirrorDetected = synchCheckBeam0 && hitResult.btShape.material == ShapeMaterial.synchronismChecker;
        // Taking the absolute value accepts a checker face hit from either side.
        var dot = Mathf.Abs(Vector3.Dot(hitResult.hitNormal, _beamRays[0].direction));
        topMirrorDetected &= dot > _dotThreshold;
        var synchCheckBeamN = BulletLite.RayCast(_beamRays[_beamOrigins.Length - 1], out hitResult, range, BtCollisionFilterMasks.IgnoreCamerasAndGizmos, BtCollisionFilterGroups.RayCast);
        var bottomMirrorDetected = synchCheckBeamN && hitResult.btShape.material == ShapeMaterial.synchronismChecker;
        dot = Mathf.Abs(Vector3.Dot(hitResult.hitNormal, _beamRays[_beamOrigins.Length - 1].direction));
        bottomMirrorDetected &= dot > _dotThreshold;
        if (mediator.Current == Contexts.Edit)
            _isOperational = topMirrorDetected && bottomMirrorDetected;

        // Calculate beam interruptions
        _interruptedBeamCount = 0;
        for (var i = 0; i < _interruptedBeams.Length; ++i)
        {
            _interruptedBeams[i] = CheckBeam(_beamRays[i], out _beamHitDistances[i], out var shapeMaterial);
            // Beams that land on a checker or receiver are unbroken, not blocked; the material is
            // only read when the hit flag is true.
            var isSync = _interruptedBeams[i] && (shapeMaterial == ShapeMaterial.synchronismChecker || shapeMaterial == ShapeMaterial.receiver);
            // A blocked beam reports true only while aligned and in Run, so Edit mode and a
            // misaligned curtain read all-clear.
            DetectedBeams[i] = _isOperational && !isSync && _interruptedBeams[i] && mediator.Current == Contexts.Run;
            if (DetectedBeams[i])
                _interruptedBeamCount++;
        }
    }

    protected override void OnChangeToEdit()
    {
        ResetState();
    }

    protected override void OnChangeToRun()
    {
        ResetState();
        // Rays are rebuilt at once so the drawn lines match the current pose before the first Run
        // tick.
        for (var i = 0; i < _beamOrigins.Length; ++i)
        {
            _beamOrigins[i] = topBeamOrigin.position - (topBeamOrigin.up * i * _distanceBetweenBeams);
            _beamRays[i].origin = _beamOrigins[i];
            _beamRays[i].direction = topBeamOrigin.forward;
        }
    }

    /// <summary>
    /// Clears the interruption flags and count; DetectedBeams is left for the next tick to
    /// overwrite.
    /// </summary>
    protected override void ResetState()
    {
        for (var i = 0; i < _interruptedBeams.Length; ++i)
            _interruptedBeams[i] = false;
        _interruptedBeamCount = 0;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The world instance may already be gone at teardown, so the handler is removed only when
        // it exists.
        if (BtDiscreteDynamicsWorld.Instance != null)
            BtDiscreteDynamicsWorld.Instance.InternalTick -= InternalTick;
    }

    private void Update()
    {
        if (BtDiscreteDynamicsWorld.Instance == null) return;

        Common.SetEmissiveColor(emissiveRenderer, 0, _isOperational ? onColor : offColor);
        for (var i = 0; i < _detectionLines.Length; ++i)
        {
            // Detection line visualization
            var distance = _interruptedBeams[i] ?
                _beamHitDistances[i] : range;
            // A blocked beam is drawn to its hit point, an unbroken one to full range.
            _detectionLines[i].SetPosition(0, _beamRays[i].origin);
            _detectionLines[i].SetPosition(1, _beamRays[i].origin + _beamRays[i].direction * distance);
            // Texture repeats scale with length at 25 per unit: a 1.5 beam gets 37.5.
            _detectionLineMaterials[i].mainTextureScale = new Vector2(distance * 25, 1f);
            _detectionLines[i].enabled = mediator.Current == Contexts.Edit || scene.DebugSensorRange;
        }
    }

    #endregion

    private bool CheckBeam(Ray beamRay, out float hitDistance, out ShapeMaterial shapeMaterial)
    {
        var hit = BulletLite.RayCast(beamRay, out var hitResult, range, BtCollisionFilterMasks.IgnoreCamerasAndGizmos, BtCollisionFilterGroups.RayCast);
        // On a miss, distance is 0 and material is the value cast from -1.
        hitDistance = hit ? (beamRay.origin - hitResult.hitPoint).magnitude : 0f;
        shapeMaterial = hit ? hitResult.btShape.material : (ShapeMaterial)(-1);
        return hit;
    }
}
